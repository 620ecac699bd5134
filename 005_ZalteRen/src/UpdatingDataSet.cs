using System;
using System.Runtime.InteropServices;

namespace ZalteRen
{
   /// <summary>
   /// UpdatingDataSet provides a COM IDispatch socket and implementation for IUpdatingDataSet.
   /// </summary>
   [Guid("6F417BAC-8D2A-46D0-877C-72570D23B43F")]
   [System.ComponentModel.Description("ZalteRen UpdatingDataSet class")]
   [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.None)]
   public class UpdatingDataSet : IUpdatingDataSet
   {
      /// <summary>
      /// Initializes the underlying component of type OutputComponentInternalUpdates; inherits init from OutputComponentInternalBase.
      /// </summary>
      public void Init(ComponentMetaData metaData, PopulateErrorComponentDelegate populateErrorComponentDelegate, bool bFullRowUpdates, SetUpdateStateDelegate setUpdateStateDelegate, GetHeaderParameterValueDelegate getHeaderParameterValueDelegate, GetDateTimeFormatDelegate getDateTimeFormatDelegate)
      {
         m_component.Init(metaData, populateErrorComponentDelegate, getDateTimeFormatDelegate);
         m_component.SetFullRowUpdates(bFullRowUpdates);
         // A new set starts as fully retrieved, so the first AddResponseData returns true.
         m_component.HasRetrievedAllRows = true;
         m_component.SetUpdateStateDelegate(setUpdateStateDelegate);
         m_component.SetGetHeaderParameterValueDelegate(getHeaderParameterValueDelegate);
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
      /// IDataSet.Get is not supported by this component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("Get method")]
      public object Get(object oFieldName, int nRowIndex = 0)
      {
         // Update rows have to be read with GetRowsAndRemove and then the RetrievedData methods;
         // direct reads always throw.
         Util.VerifyThrow(false, ErrorId.UnsupportedMethodInComponent, m_component.PopulateErrorComponent);
         return null;
      }

      /// <summary>
      /// IDataSet.GetRows is not supported by this component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("GetRows method")]
      public object GetRows(object oOneOrMoreFieldNames, int nStartRowIndex = -1, int nNumRowsToRetrieve = -1)
      {
         Util.VerifyThrow(false, ErrorId.UnsupportedMethodInComponent, m_component.PopulateErrorComponent);
         return null;
      }

      /// <summary>
      /// Implements IUpdatingDataSet.GetRowsAndRemove for the underlying component.
      ///  This method removes the oldest pending update rows of the underlying component and returns them.
      ///  If nRowsToRetrieveAndRemove is -1, all pending updates are returned. When no pending updates
      ///  remain, HasRetrievedAllRows is set to TRUE.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("GetRowsAndRemove method")]
      public object GetRowsAndRemove(int nRowsToRetrieveAndRemove = -1)
      {
         // The -1 default means a script that passes no argument drains every pending row.
         return m_component.GetRowsAndRemove(nRowsToRetrieveAndRemove);
      }

      /// <summary>
      /// Implements IUpdatingDataSet.GetFromRetrievedData for the underlying component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("GetFromRetrievedData method")]
      public object GetFromRetrievedData(object oFieldName, ref object oRetrieveData, int nRowIndex = 0)
      {
         return m_component.GetFromRetrievedData(oFieldName, ref oRetrieveData, nRowIndex);
      }

      /// <summary>
      /// Implements IUpdatingDataSet.GetRowsFromRetrievedData for the underlying component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("GetRowsFromRetrievedData method")]
      public object GetRowsFromRetrievedData(object oOneOrMoreFieldNames, ref object oRetrievedData, int nStartRow = -1, int nNumRowsToRetrieve = -1)
      {
         return m_component.GetRowsFromRetrievedData(oOneOrMoreFieldNames, ref oRetrievedData, nStartRow, nNumRowsToRetrieve);
      }

      /// <summary>
      /// Implements IUpdatingDataSet.AvailableFieldTypes for the underlying component.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("GetAvailableFieldTypes method")]
      public object GetAvailableFieldTypes()
      {
         return m_component.AvailableFieldTypes();
      }

      /// <summary>
      /// AddResponseData adds one row of data in result rows oData when "updated" data for "all rows" is received by the
      /// SDO client during OnAccountBuilderResponseX.
      /// </summary>
      /// <param name="oData">The update row data to add.</param>
      /// <param name="nRowId">The rowid of the incoming update row oData.</param>
      /// <returns>The prior "all rows" state, which is used by AccountBuilderSDOAdaptor::AddResponseData() to determine
      /// if the client should be notified of updated or retrieved data events.</returns>
      public bool AddResponseData(object oData, int nRowId)
      {
         // nRowId is used only when full-row updates are off, where it picks the buffered row to
         // overwrite.
         return m_component.AddData(oData, nRowId);
      }

      /// <summary>
      /// HasRetrievedAllRows returns true if all update rows have been retrieved. This is not a COM interface method.
      /// </summary>
      public bool HasRetrievedAllRows
      {
         get
         {
            return m_component.HasRetrievedAllRows;
         }
      }

      private OutputComponentInternalUpdates m_component = new OutputComponentInternalUpdates();

   } // end class UpdatingDataSet
} // end namespace ZalteRen
