/*
 * Declares the enums and delegates shared across ZalteRen: date and field formats, error ids, data
 * categories, header parameter ids, request and response status codes, and callback signatures.
 * Util uses two of them directly: VerifyThrow and ThrowToClient turn an ErrorId into a client
 * error, and FormatSingleValueForOutput maps a FieldDataCategory to a COM variant. Enums marked
 * ComVisible with a Guid go into the type library, so their member values are fixed for clients.
 */
using System.Runtime.InteropServices;

namespace ZalteRen
{
  /// <summary>
  /// The explicit values 0 and 1 are what a COM client reads or writes through
  /// IRequest.DateTimeFormat.
  /// </summary>
  [ComVisible(true), Guid("F8CA9A88-132A-4D11-8AF1-58B554E3CA5C")]
  public enum DateTimeFormat
  {
    EnvironmentDateTime = 0,
    ISO8601 = 1
  }

  /// <summary>
  /// ThrowToClient turns an id into the HRESULT int.MinValue + id, which sets the severity bit; for
  /// example, ValueOutOfBounds (40036, or 0x9C64) becomes 0x80009C64. When VerifyThrow runs off the
  /// main-thread dispatcher, it throws InternalException carrying the id instead. The TryParse
  /// helpers raise ValueOutOfBounds with the rejected value and the target type name as message
  /// arguments.
  /// </summary>
  public enum ErrorId
  {
    ERROR_IDS_DESKTOP_WEB_SERVICES_SESSION_KEY_INVALID      = 25033,
    TimestampOutOfIntegrityWindow                           = 25034,
    Timeout                                                 = 40000,
    RequestManagerServerResponse                            = 40001,
    CannotCallExecute                                       = 40002,
    RetrieveInvalidField                                    = 40003,
    ArgumentMustBeAnArray                                   = 40004,
    RequestedRowOutOfBounds                                 = 40005,
    MaximumArrayDimensionsIsTwo                             = 40006,
    InvalidFieldNameType                                    = 40007,
    FieldNameMustNotBeAnArray                               = 40008,
    InvalidRowIndex                                         = 40009,
    FieldNamesCannotBeNull                                  = 40010,
    InvalidNumberOfRowsToRetrieve                           = 40011,
    FieldNameMustBeStringOrArray                            = 40012,
    StartRowIndexBeyondMaxRows                              = 40013,
    RequestedRowsExceedAvailable                            = 40014,
    SetInvalidField                                         = 40015,
    NonArrayFieldCannotAddMoreThanOne                       = 40016,
    FieldExceededMaxElements                                = 40017,
    NonArrayFieldSetAtIndexZeroOnly                         = 40018,
    SetNonNullableFieldToNull                               = 40019,
    FailedToParseValueForField                              = 40020,
    NoFieldNamesRequireArrayOfFieldsAndValues               = 40021,
    ArrayOfFieldNamesRequireArrayOfValues                   = 40022,
    UnequalArrayOfFieldsAndColumnsOfValues                  = 40023,
    InvalidRequestDataType                                  = 40024,
    AddMethodSupportsSingleFieldsOnly                       = 40025,
    ZalnoroProOffline                                         = 40026,
    ZalnoroProLoggedOff                                       = 40027,
    InvalidMethod                                           = 40028,
    FailedServiceSessionStart                               = 40029,
    TimedOutRequestingServerMethodsMetaData                 = 40030,
    TimedOutRequestingMethodColumnsMetaData                 = 40031,
    TimedOutRequestingMethodParametersMetaData              = 40032,
    TimedOutZalnoroSessionStart                               = 40033,
    TimedOutServiceSessionStart                             = 40034,
    FailedAddIntoDataStorePossibleTypeConversionError       = 40035,
    ValueOutOfBounds                                        = 40036,
    AllFieldNamesInArrayMustBeStrings                       = 40037,
    FailedInsertIntoDataStorePossibleBadIndexOrBadTypeConversion    = 40038,
    InvalidNumberOfUpdateRowsRequested                      = 40039,
    UnsupportedMethodInComponent                            = 40040,
    RetrievedDataNot2DArray                                 = 40041,
    RetrievedDataFieldCountDoesNotMatchMetaData             = 40042,
    ExceededUpdateRowsMaximum                               = 40043,
    CannotSetUpdateRowsMaximumBeyondHardLimit               = 40044,
    WaitForCreateMethodToReturnBeforeCallingAgain                   = 40045,
    CreateMethodErrorInAnotherThread                        = 40046,
    RestartRequestFailed                                    = 40047,
    ServerMethodsMetaDataRequestFailedInAnotherThread       = 40048,
    MethodMetaDataRequestFailedInAnotherThread              = 40049,
    CannotSetValueToEmptyVariant                            = 40050,
    DictionaryKeyCannotBeNull                               = 40051,
    CannotSetAllowServerRequestsToEndOnAccessChangesAfterCreateMethod   =40052,
    Max                                                     = 45000
  }

  /// <summary>
  /// FormatSingleValueForOutput returns null for Empty, which COM sees as an empty variant, and
  /// DBNull.Value for Null. Only Value passes the stored object through, and an SdoVariant is
  /// converted to a dictionary first.
  /// </summary>
  public enum FieldDataCategory
  {
    Value = 0,
    Null = 1,
    Empty = 2
  }

  /// <summary>
  /// Sixteen members numbered 0 to 15 with no gaps; because clients see these numbers, renumbering
  /// a member changes what they receive.
  /// </summary>
  [ComVisible(true), Guid("A4D58094-0F0E-47F0-A068-FDA25B94366C")]
  public enum FieldType
  {
    String = 0,
    XMLElement = 1,
    UnsignedByte = 2,
    Int16 = 3,
    Boolean = 4,
    Int32 = 5,
    Date = 6,
    Time = 7,
    Int64 = 8,
    Float = 9,
    Double = 10,
    DateTime = 11,
    DateTimeMS = 12,
    TimeMS = 13,
    Dictionary = 14,
    Base64Binary = 15
  }

  /// <summary>
  /// Returns a DateTimeFormat on demand, so code holding only the delegate can ask for the setting
  /// each time it needs it.
  /// </summary>
  public delegate DateTimeFormat GetDateTimeFormatDelegate();

  /// <summary>
  /// Looks up one header value by field name and returns an untyped object, so callers must check
  /// its runtime type, as the TryParse helpers do.
  /// </summary>
  public delegate object GetHeaderParameterValueDelegate(string strHeaderFieldName);

  /// <summary>
  /// PageAutomatically through UpdateRowsMaximum take -1 to -4, so they never collide with the
  /// positive ids, and Invalid takes -9999, distinct from every other member.
  /// </summary>
  internal enum HeaderParameter
  {
    SessionKey                  = 2755,
    Identity                    = 893,
    RequestID                   = 2162,
    PageSizeMaximum             = 1316,
    Watch                       = 2020,
    TimeOut                     = 3804,
    WaitForResponse             = 6752,
    PagingDirection             = 2056,
    Bookmark                    = 5281,
    PageAutomatically           = -1,
    RequestDataType             = -2,
    MergeUpdatesIntoHistoricalData  = -3,
    UpdateRowsMaximum               = -4,
    Invalid                     = -9999
  }

  /// <summary>
  /// CommunicationStatus reuses three of these numbers, so changing a value here breaks that
  /// correspondence.
  /// </summary>
  internal enum IDSRequestStatus
  {
    IDSRequestStatusIdle                    = 0,
    IDSRequestStatusMoreDataPending         = 1,
    IDSRequestStatusFinished                = 2,
    IDSRequestStatusWatching                = 3,
    IDSRequestStatusExpired                 = 4,
    IDSRequestStatusTerminated              = 5,
    IDSRequestStatusRetryForServiceSessionKey   = 6
  }

  /// <summary>
  /// The RequestStatus integer of a response, as IDSRequestStatus numbers it.
  /// </summary>
  internal enum CommunicationStatus
  {
    /// <summary>
    /// Equals IDSRequestStatusMoreDataPending.
    /// </summary>
    CS_Part                     = 1,
    /// <summary>
    /// Equals IDSRequestStatusFinished.
    /// </summary>
    CS_Success                  = 2,
    /// <summary>
    /// Equals IDSRequestStatusTerminated; values 0, 3, 4 and 6 have no counterpart here.
    /// </summary>
    CS_Abort                    = 5
  }

  /// <summary>
  /// The status code at the head of a response's status data.
  /// </summary>
  internal enum StatusCode
  {
    /// <summary>
    /// Values run 0 to 3 without gaps, and each one reports data as ready.
    /// </summary>
    DataReady                   = 0,
    DataMorePagesFollow         = 1,
    DataReadyGoingToWatch       = 2,
    DataReadyWatching           = 3
  }

  /// <summary>
  /// These three delegates take no arguments, so a handler learns nothing from the call itself and
  /// must query its source for the current state.
  /// </summary>
  public delegate void DataErrorDelegate();

  public delegate void DataReadyDelegate();

  public delegate void DataUpdateDelegate();
}
