using System;
using System.Runtime.InteropServices;

namespace ZalteRen
{
   /// <summary>
   /// DataSet provides a COM IDispatch socket and implementation for IDataSet.
   /// </summary>
   [Guid("FD4546E8-AEDF-4B9E-9CE4-E4679D3B1B24")]
   [System.ComponentModel.Description("ZalteRen DataSet class")]
   [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.None)]
   public class DataSet : IDataSet
   {
      /// <summary>
      /// Initializes the underlying component of type OutputComponentInternalMultiRow; inherits init from OutputComponentInternalBase.
      /// </summary>
      public void Init(ComponentMetaData metaData, PopulateErrorComponentDelegate populateErrorComponentDelegate, GetDateTimeFormatDelegate getDateTimeFormatDelegate)
      {
         // Init has to run before any other call, because the component has no metadata or error
         // delegate until then.
         m_component.Init(metaData, populateErrorComponentDelegate, getDateTimeFormatDelegate);
      }

      /// <summary>
      /// Implements IDataSet.AvailableFields for the underlying component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("AvailableFields method")]
      public object GetAvailableFields()
      {
         return m_component.AvailableFields();
      }

      /// <summary>
      /// Implements IDataSet.Count for the underlying component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("Count method")]
      public int GetCount()
      {
         return m_component.GetCount();
      }

      /// <summary>
      /// Implements IDataSet.Get for the underlying component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("Get method")]
      public object Get(object oFieldName, int nRowIndex = 0)
      {
         return m_component.Get(oFieldName, nRowIndex);
      }

      /// <summary>
      /// Implements IDataSet.GetRows for the underlying component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("GetRows method")]
      public object GetRows(object oOneOrMoreFieldNames, int nStartRowIndex = -1, int nNumRowsToRetrieve = -1)
      {
         return m_component.GetRows(oOneOrMoreFieldNames, nStartRowIndex, nNumRowsToRetrieve);
      }

      /// <summary>
      /// Implements IDataSet.AvailableFieldTypes for the underlying component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("GetAvailableFieldTypes method")]
      public object GetAvailableFieldTypes()
      {
         return m_component.AvailableFieldTypes();
      }

      /// <summary>
      ///  AddResponseData adds one row of data in result rows oData.
      /// </summary>
      /// <param name="oData">The row data to add.</param>
      public void AddResponseData(object oData)
      {
         // Each call adds one row; there is no row id here, so nothing is merged.
         m_component.AddData(oData);
      }

      /// <summary>
      /// ClearFieldsData clears out the fields data.
      /// </summary>
      public void ClearFieldsData()
      {
         m_component.ClearFieldsData();
      }

      /// <summary>
      /// Set sets a actual data to output DataSet
      /// </summary>
      /// <param name="strSingleFieldName"> strSingleFieldName is field name in output field list</param>
      /// <param name="oFieldValue"> oFieldValue </param>
      /// <param name="fieldType"> fieldType is data type of oFieldValue. For scrpit, value=Null, so it cannot be guess the type by oFieldValue should explicitly pass the fields type</param>
      public void Set(string strSingleFieldName, object oFieldValue, FieldType fieldType)
      {
         // The type is given explicitly because a null value from script carries no type of its
         // own.
         m_component.Set(strSingleFieldName, oFieldValue, fieldType);
      }

      /// <summary>
      /// Each DataSet owns its own component, so separate DataSet instances never share rows.
      /// </summary>
      private OutputComponentInternalMultiRow m_component = new OutputComponentInternalMultiRow();

   } // end class DataSet
} // end namespace ZalteRen
