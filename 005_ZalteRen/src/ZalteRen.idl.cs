/*
 * Defines the COM interfaces of ZalteRen: read-only, updating and writable data sets, request
 * input and output, the request itself, and the manager that creates requests. Each is a dual
 * interface with a fixed Guid, so clients can bind early through the vtable or late through
 * IDispatch using each member's DispId. The three data-set interfaces give their shared members
 * the same DispIds, 1 to 5, so a late-bound call reaches the same member on any of them. Each
 * extension has its own range: 1001 upward for updating and 2001 upward for writable.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ZalteRen
{
  [ComVisible(true), Guid("50D988E7-E7D8-400A-BE7E-79602ED2163C"), InterfaceType(ComInterfaceType.InterfaceIsDual), Description("ZalteRen DataSet interface")]
  public interface IDataSet
  {
    [DispId(1), Description("Get all fields in the data")]
    object GetAvailableFields();

    [DispId(2), Description("The number of rows")]
    int GetCount();

    /// <summary>
    /// RowIndex defaults to 0, and GetRows' start and count default to -1; C# optional parameters
    /// are exported as optional in the type library, so late-bound callers can omit them.
    /// </summary>
    [DispId(3), Description("Get the value of a field on a particular row")]
    object Get(object FieldName, int RowIndex = 0);

    [DispId(4), Description("Get the value of one or more fields in one or more rows")]
    object GetRows(object OneOrMoreFieldNames, int StartRowIndex = -1, int NumRowsToRetrieve = -1);

    [DispId(5), Description("Get the field types of the data")]
    object GetAvailableFieldTypes();
  }

  [ComVisible(true), Guid("9D98CDBC-3BFC-479C-8A42-6995120B4F1E"), InterfaceType(ComInterfaceType.InterfaceIsDual), Description("ZalteRen Input interface")]
  public interface IInput
  {
    /// <summary>
    /// Each property returns a WritableDataSet, so header, bookmark and parameters all take values
    /// through IWritableDataSet's Add and Set.
    /// </summary>
    [DispId(2), Description("Header input component")]
    WritableDataSet Header { get; }

    [DispId(3), Description("Bookmark input component")]
    WritableDataSet Bookmark { get; }

    [DispId(4), Description("Parameters input component")]
    WritableDataSet Parameters { get; }
  }

  [ComVisible(true), Guid("15D20E30-EAD5-4138-AFEF-2B3068B650B4"), InterfaceType(ComInterfaceType.InterfaceIsDual), Description("ZalteRen Output interface")]
  public interface IOutput
  {
    /// <summary>
    /// RequestID and both session keys are methods rather than properties, so a late-bound client
    /// must invoke them instead of reading them.
    /// </summary>
    [DispId(1), Description("The request ID")]
    string RequestID();

    [DispId(2), Description("The ZALNORO session key")]
    string ZalnoroSessionKey();

    [DispId(3), Description("The service session key")]
    string ServiceSessionKey();

    [DispId(5), Description("HeaderRows output component")]
    DataSet HeaderRows { get; }

    [DispId(6), Description("NextBookmark output component")]
    DataSet NextBookmark { get; }

    [DispId(7), Description("DataRows output component")]
    DataSet DataRows { get; }

    [DispId(8), Description("Error output component")]
    DataSet Error { get; }

    /// <summary>
    /// Only UpdateRows is an UpdatingDataSet, which adds the retrieve-and-remove members to the
    /// read members the other outputs share.
    /// </summary>
    [DispId(9), Description("UpdateRows output component")]
    UpdatingDataSet UpdateRows { get; }
  }

  [ComVisible(true), Guid("9D10C2E8-6EC7-49F1-9B08-C6C36A3BF0F8"), InterfaceType(ComInterfaceType.InterfaceIsDual), Description("ZalteRen Request interface")]
  public interface IRequest
  {
    [DispId(1), Description("Executes the request")]
    void Execute();

    [DispId(2), Description("The PagingState")]
    PagingState PagingState { get; }

    [DispId(3), Description("The RequestState")]
    RequestState RequestState { get; }

    [DispId(4), Description("The UpdateState")]
    UpdateState UpdateState { get; }

    /// <summary>
    /// StopWatchingUpdates uses DispId 5555, and clients bound by DispId depend on that exact
    /// value.
    /// </summary>
    [DispId(5555), Description("Stops watching for updates")]
    void StopWatchingUpdates();

    [DispId(6), Description("Input")]
    Input Input { get; }

    [DispId(7), Description("Output")]
    Output Output { get; }

    /// <summary>
    /// This is the only settable member of IRequest, and COM clients pass its value as 0 or 1.
    /// </summary>
    [DispId(8), Description("The DateTimeFormat property")]
    DateTimeFormat DateTimeFormat { get; set; }
  }

  [ComVisible(true), Guid("A19DE3A3-5073-4C35-99AE-341FD562C33C"), InterfaceType(ComInterfaceType.InterfaceIsDual), Description("ZalteRen RequestManager interface")]
  public interface IRequestManager
  {
    /// <summary>
    /// ErrorId includes WaitForCreateMethodToReturnBeforeCallingAgain and
    /// CreateMethodErrorInAnotherThread for errors raised around this call.
    /// </summary>
    [DispId(1), Description("Creates a request object")]
    Request CreateMethod(string Service, string Server, string Method, RequestDataType ReqDataType);

    /// <summary>
    /// ErrorId includes CannotSetAllowServerRequestsToEndOnAccessChangesAfterCreateMethod for
    /// setting this after CreateMethod.
    /// </summary>
    [DispId(2), Description("Allows server requests to be ended when any access changes occur")]
    bool AllowServerRequestsToEndOnAccessChanges { get; set; }
  }

  [ComVisible(true), Guid("45B88E5F-A844-4FEC-AA00-5C0FEFBD8887"), InterfaceType(ComInterfaceType.InterfaceIsDual), Description("ZalteRen UpdatingDataSet interface")]
  public interface IUpdatingDataSet
  {
    [DispId(1), Description("Get all fields in the data")]
    object GetAvailableFields();

    [DispId(2), Description("The number of rows")]
    int GetCount();

    [DispId(3), Description("Get the value of a field on a particular row")]
    object Get(object FieldName, int RowIndex = 0);

    [DispId(4), Description("Get the value of one or more fields in one or more rows")]
    object GetRows(object OneOrMoreFieldNames, int StartRowIndex = -1, int NumRowsToRetrieve = -1);

    /// <summary>
    /// RowsToRetrieveAndRemove defaults to -1, the same default GetRows uses for its count.
    /// </summary>
    [DispId(1001), Description("Retrieves the data and delete them from the internal store")]
    object GetRowsAndRemove(int RowsToRetrieveAndRemove = -1);

    /// <summary>
    /// RetrievedData is passed by reference, so it is marshalled as an in/out VARIANT pointer and
    /// the callee may replace it.
    /// </summary>
    [DispId(1002), Description("Get the value of field in the data")]
    object GetFromRetrievedData(object FieldName, ref object RetrievedData, int RowIndex = 0);

    [DispId(1003), Description("Get the value of one or more fields in one or more rows")]
    object GetRowsFromRetrievedData(object OneOrMoreFieldNames, ref object RetrievedData, int StartRow = -1, int NumRowsToRetrieve = -1);

    [DispId(5), Description("Get the field types of the data")]
    object GetAvailableFieldTypes();
  }

  [ComVisible(true), Guid("4368301B-08E8-4C60-A414-8E5A02AF1482"), InterfaceType(ComInterfaceType.InterfaceIsDual), Description("ZalteRen WritableDataSet interface")]
  public interface IWritableDataSet
  {
    [DispId(1), Description("Get all fields in the data")]
    object GetAvailableFields();

    [DispId(2), Description("The number of rows")]
    int GetCount();

    [DispId(3), Description("Get the value of a field on a particular row")]
    object Get(object FieldName, int RowIndex = 0);

    [DispId(4), Description("Get the value of one or more fields in one or more rows")]
    object GetRows(object OneOrMoreFieldNames, int StartRowIndex = -1, int NumRowsToRetrieve = -1);

    /// <summary>
    /// Add takes one field and one value, while Set takes one or more of each at RowIndex; ErrorId
    /// has AddMethodSupportsSingleFieldsOnly for the former.
    /// </summary>
    [DispId(2001), Description("Add a single value to a field")]
    void Add(object FieldName, object Value);

    [DispId(2002), Description("Set the value of one or more fields")]
    void Set(object OneOrMoreFieldNames, object OneOrMoreValues, int RowIndex = 0);

    [DispId(5), Description("Get the field types of the data")]
    object GetAvailableFieldTypes();
  }
}
