using System;
using System.Runtime.InteropServices;

namespace ZalteRen
{
   /// <summary>
   /// Output provides a COM IDispatch socket and implementation for IOutput.
   /// </summary>
   [Guid("E3BA6418-07FC-4594-A1F8-522EE5D14A92")]
   [System.ComponentModel.Description("ZalteRen Output class")]
   [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.None)]
   public class Output : IOutput
   {
      /// <summary>
      /// These keys are null until Init runs, and the getters return whatever value was stored.
      /// </summary>
      private String m_strRequestId;
      private String m_strZalnoroSessionKey;
      private String m_strServiceSessionKey;
      /// <summary>
      /// Each set of rows is created with the Output, so the properties are never null, but each
      /// one still needs its own Init before use.
      /// </summary>
      private DataSet m_headerRows = new DataSet();
      private DataSet m_nextBookmark = new DataSet();
      private DataSet m_dataRows = new DataSet();
      private DataSet m_error = new DataSet();
      private UpdatingDataSet m_updateRows = new UpdatingDataSet();

      /// <summary>
      /// Init sets m_strRequestId, m_strZalnoroSessionKey and m_strServiceSessionKey.
      /// </summary>
      public void Init(String strRequestId, String strZalnoroSessionKey, String strServiceSessionKey)
      {
         m_strRequestId = strRequestId;
         m_strZalnoroSessionKey = strZalnoroSessionKey;
         m_strServiceSessionKey = strServiceSessionKey;
      }

      /// <summary>
      /// RequestID returns the request ID.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("RequestID method")]
      public String RequestID()
      {
         return m_strRequestId;
      }

      /// <summary>
      /// ZalnoroSessionKey returns the Zalnoro session key.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("ZalnoroSessionKey method")]
      public String ZalnoroSessionKey()
      {
         return m_strZalnoroSessionKey;
      }

      /// <summary>
      /// ServiceSessionKey returns the service session key.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("ServiceSessionKey method")]
      public String ServiceSessionKey()
      {
         return m_strServiceSessionKey;
      }


      /// <summary>
      /// HeaderRows returns the IDataSet at m_headerRows.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("HeaderRows property")]
      public DataSet HeaderRows
      {
         get
         {
            return m_headerRows;
         }
      }

      /// <summary>
      /// NextBookmark returns the IDataSet at NextBookmark.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("NextBookmark property")]
      public DataSet NextBookmark
      {
         get
         {
            return m_nextBookmark;
         }
      }

      /// <summary>
      /// DataRows returns the IDataSet at m_dataRows.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("DataRows property")]
      public DataSet DataRows
      {
         get
         {
            return m_dataRows;
         }
      }

      /// <summary>
      /// Error returns the IDataSet at m_error.
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("Error property")]
      public DataSet Error
      {
         get
         {
            return m_error;
         }
      }

      /// <summary>
      /// UpdateRows returns the IDataSet at m_updateRows
      /// </summary>
      [ComVisible(true)]
      [System.ComponentModel.Description("UpdateRows property")]
      public UpdatingDataSet UpdateRows
      {
         get
         {
            return m_updateRows;
         }
      }

   } // end class Output
} // end namespace ZalteRen
