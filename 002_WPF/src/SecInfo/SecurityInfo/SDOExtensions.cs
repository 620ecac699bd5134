using ZALNORO.Client.Core.Cmd.Managed;
using System;
using WPF.Controls;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    public static class SDOExtensions
    {
        /// <summary>
        /// Given a SDO with each row being an equal length of fields, this function will create
        /// one SDORow wrapper around each row in the SDO (and nothing will be copied) 
        /// </summary>
        /// <param name="sdo">An SDO that contains multile rows with the same fields</param>
        /// <param name="typeMap">The SDOFieldTypeMap which can be used to distinguish between double fields which may have decimal places, or have thousands separators.  Use DefaultSDOFieldTypeMap for default</param>
        /// <returns>An array of SDORow objects, one per row in the SDO.</returns>
        static public SDORow[] ToRows(this SDO sdo, SDOFieldTypeMap typeMap)
        {
            // The row count is the longest field column; shorter columns leave gaps in the later
            // rows.
            Int32 rows = sdo.GetMaxRowCount();
            SDORow[] sdoRows = new SDORow[rows];
            for (int i = 0; i < rows; i++)
                sdoRows[i] = new SDORow(sdo, i, typeMap);
            return sdoRows;

        }

        static public SDORowWithCalculatedFields[] ToRowsWithCalculatedFields(this SDO sdo, SDOFieldTypeMap typeMap, CalculatedFields calcFields)
        {
            SDORow[] rows = sdo.ToRows(typeMap);
            SDORowWithCalculatedFields[] rowsWithCalcFields = new SDORowWithCalculatedFields[rows.Length];
            for (int i = 0; i < rows.Length; i++)
                rowsWithCalcFields[i] = new SDORowWithCalculatedFields(rows [i], calcFields);
            return rowsWithCalcFields;
        }

        /// <summary>
        /// Looks for a value on field 68 in the given SDO and
        /// determines if it is the last packet for a consult.
        /// </summary>
        /// <param name="sdo"> The sdo to use.</param>
        /// <returns>True if the packet says it is the last packet.</returns>
        static public bool IsLastPacket(this SDO sdo)
        {
            short iSDOProperties;
            // Bit 1 of field 68 marks the last packet. If the field is missing, the result is
            // false.
            return sdo.GetAt((SdoField)68, 0, out iSDOProperties) && ((iSDOProperties & 2) == 2);
        }


        /// <summary>
        /// Looks for a value on field 68 in the given SDO and
        /// determines if it is the first packet for a consult.
        /// </summary>
        /// <param name="sdo"> The sdo to use.</param>
        /// <returns>True if the packet says it is the first packet.</returns>
        static public bool IsFirstPacket(this SDO sdo)
        {
            short iSDOProperties;
            // Bit 0 of field 68 marks the first packet, so a single-packet reply can have both
            // bits set.
            return sdo.GetAt((SdoField)68, 0, out iSDOProperties) && ((iSDOProperties & 1) == 1);
        }


        static public Int32 GetErrorCode(this SDO sdo)
        {
            // Stays 0 when field 66 is absent, so 0 also covers "no error reported".
            Int32 errorNumber = 0;
            sdo.GetAt((SdoField)66, 0, out errorNumber); // itsSDODefinitions.SDOUO_SDO_ERR_NUMBER;
            return errorNumber;

        }
    }
}
