/*
 * Turns an ErrorId plus string arguments into a readable message. A single instance, built once
 * when the type is first used, fills a dictionary that maps each ErrorId to a composite format
 * string. GetMessage looks up that template and fills its numbered placeholders from the caller's
 * arguments. The table is written only in the constructor, so after construction every caller only
 * reads it.
 */
using System;
using System.Collections.Generic;

namespace ZalteRen
{
    /// <summary>
    /// Sealed, with a private constructor, so s_instance is the only object and every message comes
    /// from the same table.
    /// </summary>
    internal sealed class Error
    {
        /// <summary>
        /// Each template is a string.Format pattern: {0}, {1} and so on refer to the arguments
        /// passed to GetMessage in order, and a literal brace would have to be written doubled to
        /// avoid a FormatException.
        /// </summary>
        private Error()
        {
            // Entries are added with Dictionary.Add, so listing the same ErrorId twice throws
            // while the single instance is built. That shows up as a TypeInitializationException
            // on first use of the class, rather than one message quietly replacing another.
            m_id2error = new Dictionary<ErrorId, string>();
            // Needs three arguments, in order: the request ID, the ZALNORO session key and the
            // service session key.
            m_id2error.Add(ErrorId.Timeout, "Request timed out.  Request ID [{0}], ZALNORO session key [{1}], Service session key [{2}].");
            m_id2error.Add(ErrorId.RequestManagerServerResponse, "Server responded with an error in state [{0}]. Message: [{1}]  Number: [{2}]  Context: [{3}]  Method: [{4}]  Service: [{5}]  Server: [{6}].");
            m_id2error.Add(ErrorId.CannotCallExecute, "RequestState is [{0}], not allowed to call Execute in this state.");
            m_id2error.Add(ErrorId.RetrieveInvalidField, "Attempted to retrieve an invalid field [{0}].");
            // Templates without placeholders ignore any arguments supplied, because string.Format
            // leaves unused arguments out.
            m_id2error.Add(ErrorId.ArgumentMustBeAnArray, "Argument must be an array.");
            // For example, GetMessage(ErrorId.RequestedRowOutOfBounds, "5", "3") gives "The
            // requested row [5] is beyond the bounds of the available rows [3]." followed by the
            // zero-based note.
            m_id2error.Add(ErrorId.RequestedRowOutOfBounds, "The requested row [{0}] is beyond the bounds of the available rows [{1}].  Note that the row index starts at zero.");
            m_id2error.Add(ErrorId.MaximumArrayDimensionsIsTwo, "The maximum number of array dimensions supported is two.");
            m_id2error.Add(ErrorId.InvalidFieldNameType, "The field name [{0}] must be a string.");
            m_id2error.Add(ErrorId.FieldNameMustNotBeAnArray, "The field name must not be an array.");
            m_id2error.Add(ErrorId.InvalidRowIndex, "Invalid row index specified [{0}].");
            m_id2error.Add(ErrorId.FieldNamesCannotBeNull, "Field name(s) must not be null.");
            m_id2error.Add(ErrorId.InvalidNumberOfRowsToRetrieve, "Invalid number of rows to retrieve [{0}].  Must be -1 or greater than zero.");
            m_id2error.Add(ErrorId.FieldNameMustBeStringOrArray, "Field name(s) must be specified as a string or an array of strings.");
            m_id2error.Add(ErrorId.StartRowIndexBeyondMaxRows, "The start row index [{0}] is beyond the maximum available rows [{1}].  Note that the row index starts at zero.");
            m_id2error.Add(ErrorId.RequestedRowsExceedAvailable, "The number of rows requested [{0}] exceeds the number of rows available [{1}].");
            m_id2error.Add(ErrorId.SetInvalidField, "Attempted to set an invalid field [{0}].");
            m_id2error.Add(ErrorId.NonArrayFieldCannotAddMoreThanOne, "Field [{0}] is not an array, cannot add more than one element.");
            m_id2error.Add(ErrorId.FieldExceededMaxElements, "Field [{0}] has exceeded the maximum number of elements [{1}].");
            m_id2error.Add(ErrorId.NonArrayFieldSetAtIndexZeroOnly, "Field [{0}] is not an array, it can only be set at index zero, cannot set at index [{1}].");
            m_id2error.Add(ErrorId.SetNonNullableFieldToNull, "Attempting to set a non-nullable field [{0}] to null.");
            m_id2error.Add(ErrorId.FailedToParseValueForField, "Failed to parse the value [{0}] for field [{1}], check that the value is a valid type for the field.");
            m_id2error.Add(ErrorId.NoFieldNamesRequireArrayOfFieldsAndValues, "When field names are not specified, the values parameter must contain both field names and values as a two dimensional array.");
            m_id2error.Add(ErrorId.ArrayOfFieldNamesRequireArrayOfValues, "When field names are specified as an array, their corresponding values must also be specified as an array.");
            m_id2error.Add(ErrorId.UnequalArrayOfFieldsAndColumnsOfValues, "Array length of field names and the number of columns of values do not match, there must be an equal number of field names and columns of values.");
            // Unlike most templates, the allowed values are written into the text, so they must be
            // kept in step with whatever code checks RequestDataType.
            m_id2error.Add(ErrorId.InvalidRequestDataType, "Invalid value [{0}] for [RequestDataType], must be 0, 1 or 2.");
            m_id2error.Add(ErrorId.AddMethodSupportsSingleFieldsOnly, "The Add() method does not support multiple fields, add one field at a time only.");
            m_id2error.Add(ErrorId.ZalnoroProOffline, "Zalnoro Pro is offline.  Cannot continue.  Make sure Zalnoro Pro is online and loggged in.");
            m_id2error.Add(ErrorId.ZalnoroProLoggedOff, "Zalnoro Pro is logged off.  Cannot continue.  Make sure Zalnoro Pro is online and loggged in.");
            m_id2error.Add(ErrorId.InvalidMethod, "Unable to create the [{0}] method.  Please check the name of the method, service, server and the RequestDataType is valid.");
            m_id2error.Add(ErrorId.FailedServiceSessionStart, "Failed to retrieve the service session key for service [{0}] on server [{1}], check that the server is online and logged in via Zalnoro Pro.");
            m_id2error.Add(ErrorId.TimedOutRequestingServerMethodsMetaData, "Timed out requesting server method metadata for service [{0}] on server [{1}].  Please check that the server is online and logged in via Zalnoro Pro, then create a new Request object and try again.");
            m_id2error.Add(ErrorId.TimedOutRequestingMethodColumnsMetaData, "Timed out requesting columns metadata for method [{0}] from service [{1}] on server [{2}].  Please create a new Request object and try again.");
            m_id2error.Add(ErrorId.TimedOutRequestingMethodParametersMetaData, "Timed out requesting parameters metadata for method [{0}] from service [{1}] on server [{2}].  Please create a new Request object and try again.");
            m_id2error.Add(ErrorId.TimedOutZalnoroSessionStart, "Timed out starting an Zalnoro session.");
            m_id2error.Add(ErrorId.TimedOutServiceSessionStart, "Timed out starting a service session to service [{0}] on server [{1}].");
            m_id2error.Add(ErrorId.FailedAddIntoDataStorePossibleTypeConversionError, "Failed to add value of field [{0}] into data store, possible error in conversion to type [{1}], see exception [{2}].");
            m_id2error.Add(ErrorId.ValueOutOfBounds, "The value [{0}] exceeds the bounds of possible values for type [{1}].");
            m_id2error.Add(ErrorId.AllFieldNamesInArrayMustBeStrings, "All field names specified in an array must be of type string.");
            m_id2error.Add(ErrorId.FailedInsertIntoDataStorePossibleBadIndexOrBadTypeConversion, "Failed to set value of field [{0}] into data store, possible invalid index [{1}] or error in conversion to type [{2}], see exception [{3}].");
            m_id2error.Add(ErrorId.InvalidNumberOfUpdateRowsRequested, "Invalid number of update rows requested [{0}].");
            m_id2error.Add(ErrorId.UnsupportedMethodInComponent, "This method is unsupported in the current component.");
            m_id2error.Add(ErrorId.RetrievedDataNot2DArray, "The data passed in must be a 2D array.");
            m_id2error.Add(ErrorId.RetrievedDataFieldCountDoesNotMatchMetaData, "The number of columns in the data passed in [{0}] does not match the number of fields [{1}].  Invalid data passed in.");
            m_id2error.Add(ErrorId.ExceededUpdateRowsMaximum, "The maximum number of update rows that can be stored [{0}] has been exceeded, no more updates will be received.  Make sure to retrieve the update data as quickly as possible.");
            // {1} appears twice, so two arguments fill three slots. With "12000" and "10000", the
            // hard maximum reads [10000] in both places.
            m_id2error.Add(ErrorId.CannotSetUpdateRowsMaximumBeyondHardLimit, "Attempted to set UpdateRowsMaximum to [{0}] which is beyond the hard maximum of [{1}].  Please set UpdateRowsMaximum to a value less than or equal to [{1}].");
            // The four placeholders take the four CreateMethod arguments, which are echoed back in
            // call order.
            m_id2error.Add(ErrorId.WaitForCreateMethodToReturnBeforeCallingAgain, "Cannot call CreateMethod({0}, {1}, {2}, {3}) while another call to CreateMethod is in progress.  Wait until the previous CreateMethod call has returned before calling CreateMethod again.");
            m_id2error.Add(ErrorId.CreateMethodErrorInAnotherThread, "A concurrent CreateMethod call to the same service [{0}] and server [{1}] failed, which caused this CreateMethod to fail.  Please check any previous exceptions for the cause.");
            // The template is only {0}, so the caller's first argument becomes the whole message
            // unchanged.
            m_id2error.Add(ErrorId.RestartRequestFailed, "{0}");
            m_id2error.Add(ErrorId.ServerMethodsMetaDataRequestFailedInAnotherThread, "A concurrent server metadata request to the same service [{0}] and server [{1}] failed.  Please check any previous exceptions for the cause.");
            m_id2error.Add(ErrorId.MethodMetaDataRequestFailedInAnotherThread, "A concurrent method metadata request to the same service [{0}] and server [{1}] failed.  Please check any previous exceptions for the cause.");
            m_id2error.Add(ErrorId.CannotSetValueToEmptyVariant, "Cannot set value of parameter [{0}] to an empty variant.");
            m_id2error.Add(ErrorId.DictionaryKeyCannotBeNull, "Cannot set the value of a dictionary key to Null.");
            m_id2error.Add(ErrorId.CannotSetAllowServerRequestsToEndOnAccessChangesAfterCreateMethod, "Cannot set AllowServerRequestsToEndOnAccessChanges after calling CreateMethod.");
        } // So nobody can instantiate this.
        /// <summary>
        /// The runtime runs this static initializer once, before the first access to Instance, so
        /// the table is complete before any GetMessage call.
        /// </summary>
        private static readonly Error s_instance = new Error();

        /// <summary>
        /// Has an entry only for the ErrorIds added in the constructor.
        /// </summary>
        private Dictionary<ErrorId, string> m_id2error;

        public static Error Instance
        {
            get
            {
                return s_instance;
            }
        }
        
        /// <summary>
        /// Gets its result in two steps: a lookup, then formatting. The dictionary indexer throws
        /// KeyNotFoundException for an ErrorId that has no template. string.Format throws
        /// FormatException when the template uses a placeholder index at or beyond args.Length; for
        /// example, Timeout called with only two arguments fails. Arguments beyond those the
        /// template uses are ignored.
        /// </summary>
        public string GetMessage(ErrorId errID, params string[] args)
        {
            string strFormat = m_id2error[errID];
            // A null element in args is formatted as an empty string.
            return string.Format(strFormat, args);
        }
    }
}
