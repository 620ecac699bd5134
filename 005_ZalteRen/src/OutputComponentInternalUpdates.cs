using System;
using System.Collections.Generic;

namespace ZalteRen
{
   /// <summary>
   ///  OutputComponentInternalUpdates represents an OutputComponent for updates data.
   /// </summary>
   internal class OutputComponentInternalUpdates : OutputComponentInternalBase
   {
      /// <summary>
      /// The mode is read on every AddData and GetRowsAndRemove call and decides whether the row-id
      /// mapping is kept, so it is meant to be set once before any data arrives, as
      /// UpdatingDataSet.Init does.
      /// </summary>
      public void SetFullRowUpdates(bool bFullRowUpdates)
      {
         m_bFullRowUpdates = bFullRowUpdates;
      }

      /// <summary>
      ///   AddData adds one row of data oData to the pending update rows.
      /// </summary>
      /// <param name="oData">The update row data to add.</param>
      /// <param name="nRowId">The rowid of the incoming update row oData.</param>
      /// <returns> The prior "all rows" state, which is used by AccountBuilderSDOAdaptor::AddResponseData() to determine
      ///   if the client should be notified of updated or retrieved data events.</returns>
      public bool AddData(object oData, int nRowId)
      {
         lock (m_dataLock)
         {
            //
            // If we've exceeded the maximum number of update rows - no more rows are added.
            //
            if (m_bHasExceededMaxRows)
            {
               return false;
            }

            // The return value reports whether the buffer was fully drained before this row,
            // letting the caller tell a first update after a full retrieval from one that joins
            // rows not yet read.
            bool result = false;

            if (HasRetrievedAllRows)
            {
               result = true;
            }

            // Any row that is added, new or merged, leaves rows for the client to read, so the
            // drained state ends here.
            HasRetrievedAllRows = false;

            if (m_bFullRowUpdates)
            {
               CheckUpdateRowsMaximum();

               m_sdovarData.AddResponseData(oData, m_metaData, m_populateErrorComponentDelegate);
            }
            else
            {
               int pnValue = -1;

               // In consolidated mode a row id already buffered is overwritten in place, so the
               // client sees only its latest values and the row count stays the same.
               if (m_consolidationRowToIndex.TryGetValue(nRowId, out pnValue))
               {
                  int nRowCountBefore = m_sdovarData.GetRowCount();

                  // Existing key - re-insert data into current row index...
                  m_sdovarData.InsertResponseData(oData, m_metaData, pnValue, m_populateErrorComponentDelegate);

                  // RowCount should not have changed because we are performing an insert over an existing row!
                  Util.Verify(nRowCountBefore == m_sdovarData.GetRowCount(), "RowCount before and after must match when inserting consolidated updates!");
               }
               else
               {
                  // The limit is checked only when a row would be added; a merge into an existing
                  // row never grows the buffer and so is never refused.
                  CheckUpdateRowsMaximum();

                  m_sdovarData.AddResponseData(oData, m_metaData, m_populateErrorComponentDelegate);

                  // New key - add mapping for this new nRowId
                  m_consolidationRowToIndex.Add(nRowId, m_sdovarData.GetMaxRows() - 1);
               }
            }

            // Ready is signalled after every add, merges included, while still holding the lock.
            m_setUpdateStateDelegate(UpdateState.UpdateReady);

            return result;
         }
      }

      /// <summary>
      /// Every field with a PrimaryKeyIndex above zero is compared by Equals, and all of them must
      /// match for the row to count as the same one.
      /// </summary>
      private bool IsMatchingPrimaryKeys(object oDataRow, int nSdoVariantRowIndex)
      {
         List<string> m_oPrimaryKeyFields = new List<string>();

         for (int i = 0; i < m_metaData.GetFieldCount(); i++)
         {
            KeyValuePair<string, ComponentMetaData.FieldProperties> kvp = m_metaData.GetFieldPair(i);
            
            if (kvp.Value.PrimaryKeyIndex > 0)
            {
               m_oPrimaryKeyFields.Add(kvp.Key);
            }
         }

         if (m_oPrimaryKeyFields.Count > 0)
         {
            SdoVariant oTempIncomingRowSdoVariant = new SdoVariant();
            
            // Load the incoming data row into a temp SdoVariant for comparison...
            oTempIncomingRowSdoVariant.AddResponseData(oDataRow, m_metaData);

            foreach (string fieldName in m_oPrimaryKeyFields)
            {
               object oDataRowKeyValue = oTempIncomingRowSdoVariant.Get(fieldName);
               object oSdoVariantDataKeyValue = m_sdovarData.Get(fieldName, nSdoVariantRowIndex);

               if (!oDataRowKeyValue.Equals(oSdoVariantDataKeyValue))
               {
                  return false;
               }
            }

            return true;
         }
         else
         {
            // Having no primary key fields breaks this method's precondition and ends in a false
            // result.
            Util.Verify(false, "");
         }

         return false;
      }

      /// <summary>
      ///   GetRowsAndRemove removes the oldest pending update rows and returns them.
      ///   If nRowsToRetrieveAndRemove is -1, all pending updates are returned.
      ///   When no pending updates remain, HasRetrievedAllRows is set to TRUE.
      /// </summary>
      /// <param name="nRowsToRetrieveAndRemove">The number of rows to return... -1 indicates all rows.</param>
      /// <returns>A 2D array of update data to be returned to the client.</returns>
      public object GetRowsAndRemove(int nRowsToRetrieveAndRemove)
      {
         // Valid counts are -1 for all rows or any positive number; zero and other negative values
         // are rejected before the lock is taken.
         Util.VerifyThrow((nRowsToRetrieveAndRemove == -1) || (nRowsToRetrieveAndRemove > 0), ErrorId.InvalidNumberOfUpdateRowsRequested, m_populateErrorComponentDelegate, nRowsToRetrieveAndRemove.ToString());

         object oReturnObject = null;

         lock (m_dataLock)
         {
            if (m_sdovarData.GetRowCount() == 0)
            {
               // No rows to remove... return 2D Array of size (0, 0).
               HasRetrievedAllRows = true;

               // An empty buffer returns an empty 0 by 0 array rather than null and marks
               // everything as retrieved.
               oReturnObject = new object[0, 0];
            }
            else
            {
               // A request for more rows than are pending throws instead of returning fewer rows;
               // -1 always passes this check.
               Util.VerifyThrow((nRowsToRetrieveAndRemove <= m_sdovarData.GetRowCount()), ErrorId.InvalidNumberOfUpdateRowsRequested, m_populateErrorComponentDelegate, nRowsToRetrieveAndRemove.ToString(), m_sdovarData.GetRowCount().ToString());

               oReturnObject = m_sdovarData.GetRowsAndRemove(nRowsToRetrieveAndRemove, m_metaData, m_getDateTimeFormatDelegate());

               if (m_sdovarData.GetRowCount() == 0)
               {
                  HasRetrievedAllRows = true;

                  // We have just retrieved all pending updates - so set the state to indicate that the internal
                  // update buffer has been cleared, and we are waiting for new update data from the server.
                  m_setUpdateStateDelegate(UpdateState.WaitingForUpdates);
               }

               if (!m_bFullRowUpdates)
               {
                  // Removing all rows leaves no index to keep, so the whole map is cleared.
                  if (nRowsToRetrieveAndRemove == -1)
                  {
                     m_consolidationRowToIndex.Clear();
                  }
                  else
                  {
                     //
                     // Alter mapping index values so that they point to the correct rows in the SdoVariant...
                     // ... this involves removing any mapping that indexes within the range of rows 
                     // that are being removed by the client.
                     //
                     List<int> oListOfMappingsToRemove = new List<int>();
                     List<int> oListOfMappingsToDecrementIndexes = new List<int>();

                     // Keys are gathered into lists first because a Dictionary cannot be changed
                     // while it is being enumerated.
                     foreach (KeyValuePair<int, int> kvp in m_consolidationRowToIndex)
                     {
                        // Removal takes rows from the front: for example, taking 3 rows drops the
                        // mappings at indexes 0 to 2 and moves index 5 down to 2.
                        if (kvp.Value < nRowsToRetrieveAndRemove)
                        {
                           // Remove the mapping because it is leaving the SdoVariant array...
                           oListOfMappingsToRemove.Add(kvp.Key);
                        }
                        else
                        {
                           // Only decrement the index for rows that will remain in the SdoVariant array...
                           oListOfMappingsToDecrementIndexes.Add(kvp.Key);
                        }
                     }

                     // Remove any stale mappings...
                     foreach (int nRowIdKey in oListOfMappingsToRemove)
                     {
                        m_consolidationRowToIndex.Remove(nRowIdKey);
                     }

                     // Decrement any remaining mapping indexes that have now moved within the SdoVariant array...
                     foreach (int nRowIdKey in oListOfMappingsToDecrementIndexes)
                     {
                        m_consolidationRowToIndex[nRowIdKey] -= nRowsToRetrieveAndRemove;

                        Util.Verify((m_consolidationRowToIndex[nRowIdKey] >= 0), "Index of SdoVariant row must be greater than or equal to zero");
                     }
                  }
               }
            }
         }

         return oReturnObject;
      }

      public bool HasRetrievedAllRows
      {
         get;

         set;
      }

      public void SetUpdateStateDelegate(SetUpdateStateDelegate setUpdateStateDelegate)
      {
         m_setUpdateStateDelegate = setUpdateStateDelegate;
      }

      public void SetGetHeaderParameterValueDelegate(GetHeaderParameterValueDelegate getHeaderParameterValueDelegate)
      {
         m_getHeaderParameterValueDelegate = getHeaderParameterValueDelegate;
      }

      /// <summary>
      /// A value that is not a rank-2 array throws, so the false branch in the callers is never
      /// reached by the code shown.
      /// </summary>
      private bool Validate2DArrayAndGetDimensions(object oRetrievedData, ref int nRows, ref int nColumns)
      {
         Util.VerifyThrow(oRetrievedData.GetType().IsArray && (oRetrievedData.GetType().GetArrayRank() == 2), ErrorId.RetrievedDataNot2DArray, PopulateErrorComponent);
         object[,] oRetrievedUpdateRows = (object[,])oRetrievedData;

         nRows = oRetrievedUpdateRows.GetLength(0);
         nColumns = oRetrievedUpdateRows.GetLength(1);

         return true;
      }

      /// <summary>
      ///  GetFromRetrievedData retrieves one column of data for one row from oRetrievedData, as in returning an IDataSet.Get(...)
      ///   type of thing, based on oFieldName and nRowIndex.
      /// </summary>
      /// <param name="oFieldName">The column name.  May not be null or empty, and must be a valid column that was defined
      ///   in the originating SDO's DataDefinitions.</param>
      /// <param name="oRetrievedData">A 2D array of result data retrieved from a previous call to IUpdatingDataSet.GetRowsAndRemove(...).</param>
      /// <param name="nRowIndex">The row index from the row we wish to retrieve. Value must be greater than or equal to zero and within the
      /// number of rows in oRetrievedData.</param>
      /// <returns>An object representing the value from the Nth row of the specified field.</returns>
      public object GetFromRetrievedData(object oFieldName, ref object oRetrievedData, int nRowIndex)
      {
         int nRows = 0, nColumns = 0;

         if (!Validate2DArrayAndGetDimensions(oRetrievedData, ref nRows, ref nColumns))
         {
            return null;
         }

         object[,] oRetrievedUpdateRows = (object[,])oRetrievedData;

         int nMetaDataFieldCount = m_metaData.GetFieldCount();

         // The column count must match the metadata, because field names are resolved to indexes
         // through the metadata.
         Util.VerifyThrow((nColumns == nMetaDataFieldCount), ErrorId.RetrievedDataFieldCountDoesNotMatchMetaData, PopulateErrorComponent, nColumns.ToString(), nMetaDataFieldCount.ToString());
         Util.VerifyThrow((nRowIndex >= 0), ErrorId.InvalidRowIndex, PopulateErrorComponent, nRowIndex.ToString());
         Util.VerifyThrow((nRowIndex < nRows), ErrorId.RequestedRowOutOfBounds, PopulateErrorComponent, nRowIndex.ToString(), nRows.ToString());
         Util.VerifyThrow((oFieldName.GetType() == typeof(string)), ErrorId.InvalidFieldNameType, PopulateErrorComponent, oFieldName.ToString());

         int nFieldIndex = m_metaData.GetFieldNameIndex((string)oFieldName);

         Util.VerifyThrow((nFieldIndex != -1), ErrorId.RetrieveInvalidField, PopulateErrorComponent, (string)oFieldName);

         return oRetrievedUpdateRows[nRowIndex, nFieldIndex];
      }

      /// <summary>
      /// GetRowsFromRetrievedData retrieves one or more columns of data for a range of one or more rows from oRetrievedData, as in returning an
      /// IDataSet.GetRows(...) type of thing, based on one or more oFieldNames, nStartRow and nNumRowsToRetrieve.
      /// </summary>
      /// <param name="oOneOrMoreFieldNames">A scalar or JSCRIPT array of column names.  May not be null or empty, and must be a valid column that was defined
      /// in the originating SDO's DataDefinitions.</param>
      /// <param name="oRetrievedData">A 2D array of result data retrieved from a previous call to IUpdatingDataSet.GetRowsAndRemove(...).</param>
      /// <param name="nStartRow">Any value of -1: all rows are returned.
      /// Any value greater than -1: value is used to specify the start row to retrieve.</param>
      /// <param name="nNumRowsToRetrieve">Any value of -1: all rows, from the start row to the end of all the rows, are retrieved.
      /// Any value greater than -1: the number of rows specified, from the start row, are retrieved.</param>
      /// <returns>
      ///  A 2D array of the requested rows/fields.  The returned array is ordered in the manner requested, that the fields are ordered
      ///  by oOneOrMoreFieldNames, and the rows start at the requested start row.
      /// </returns>
      public object GetRowsFromRetrievedData(object oOneOrMoreFieldNames, ref object oRetrievedData, int nStartRow, int nNumRowsToRetrieve)
      {
         int nRows = 0, nColumns = 0;

         if (!Validate2DArrayAndGetDimensions(oRetrievedData, ref nRows, ref nColumns))
         {
            return null;
         }

         object[,] oRetrievedUpdateRows = (object[,])oRetrievedData;

         Util.VerifyThrow(((int)(nColumns) == m_metaData.GetFieldCount()), ErrorId.RetrievedDataFieldCountDoesNotMatchMetaData, PopulateErrorComponent, nColumns.ToString(), m_metaData.GetFieldCount().ToString());
         Util.VerifyThrow((nStartRow >= -1), ErrorId.InvalidRowIndex, PopulateErrorComponent, nStartRow.ToString());

         // A start row of -1 with no rows returns an empty array before the start-row bound check,
         // which would fail when there are no rows.
         if ((nStartRow == -1) && (nRows == 0))
         {
            object[,] oArrayNoRows = new object[0, 0];
            return oArrayNoRows;
         }

         Util.VerifyThrow((nStartRow < nRows), ErrorId.StartRowIndexBeyondMaxRows, PopulateErrorComponent, nStartRow.ToString(), nRows.ToString());

         if (nStartRow > -1)
         {
            // This bound applies only when a start row is given; with nNumRowsToRetrieve at -1 the
            // sum stays below nRows, so it passes.
            Util.VerifyThrow(((nStartRow + nNumRowsToRetrieve) <= nRows), ErrorId.RequestedRowsExceedAvailable, PopulateErrorComponent, nNumRowsToRetrieve.ToString(), nRows.ToString());
         }

         object[] arrayFields;

         if (oOneOrMoreFieldNames.GetType().IsArray)
         {
            // When an array is passed, only its first row of field names is used.
            arrayFields = GetRowFromArray(oOneOrMoreFieldNames, 0);
         }
         else
         {
            // If a scalar is passed as input, simply convert it to a single row array for use below.
            arrayFields = new object[] { oOneOrMoreFieldNames };
         }

         List<int> arrayRequestedFieldIndexes = new List<int>();

         int nNumFieldsToRetrieve = arrayFields.GetLength(0);

         for (int i = 0; i < nNumFieldsToRetrieve; i++)
         {
            Util.VerifyThrow((arrayFields[i].GetType() == typeof(string)), ErrorId.InvalidFieldNameType, PopulateErrorComponent, arrayFields[i].ToString());

            int nFieldIndex = m_metaData.GetFieldNameIndex((string)arrayFields[i]);

            Util.VerifyThrow((nFieldIndex != -1), ErrorId.RetrieveInvalidField, PopulateErrorComponent, (string)arrayFields[i]);

            arrayRequestedFieldIndexes.Add(nFieldIndex);
         }

         object[,] arrayReturn;

         object[,] arrayRetrieved = (object[,])oRetrievedData;

         // For example, with 10 rows, a start row of 4 and a count of -1 gives 6 rows; a start row
         // of -1 ignores the count and returns all 10.
         int nActualNumRowsToRetrieve = (nStartRow == -1) ? nRows : ((nNumRowsToRetrieve == -1) ? (nRows - nStartRow) : nNumRowsToRetrieve);

         if (nStartRow == -1)
         {
            nStartRow = 0;
         }

         // The result has columns in the requested field order, and a field that appears twice is
         // copied twice.
         arrayReturn = new object[nActualNumRowsToRetrieve, nNumFieldsToRetrieve];
         int nArrayReturnFieldCvt = 0;

         for (int n = 0; n < nNumFieldsToRetrieve; n++)
         {
            int nArrayRetrievedRow = nStartRow;

            for (int m = 0; m < nActualNumRowsToRetrieve; m++)
            {
               arrayReturn[m, n] = arrayRetrieved[nArrayRetrievedRow++, arrayRequestedFieldIndexes[nArrayReturnFieldCvt]];
            }

            nArrayReturnFieldCvt++;
         }

         return arrayReturn;
      }

      private void CheckUpdateRowsMaximum()
      {
         object oMaxUpdateRows = m_getHeaderParameterValueDelegate(HeaderParameter.UpdateRowsMaximum.ToString());
         // When the header parameter is null or empty the limit falls back to 10000 rows.
         int nMaxUpdateRows = (Util.IsVariantNullOrEmpty(oMaxUpdateRows)) ? 10000 : (int)oMaxUpdateRows;

         if (m_sdovarData.GetRowCount() >= nMaxUpdateRows)
         {
            // The flag is set before the throw and is never cleared, so once the limit is reached
            // every later AddData returns false without adding.
            m_bHasExceededMaxRows = true;
            Util.VerifyThrow(false, ErrorId.ExceededUpdateRowsMaximum, PopulateErrorComponent, nMaxUpdateRows.ToString());
         }
      }

      // A dictionary mapping an update row id (int) to the index of its pending Update SdoVariant row (int).
      private Dictionary<int, int> m_consolidationRowToIndex = new Dictionary<int, int>();

      // Indicates if all update row attributes should be retrieved (i.e. all attributes in the update DataDefinitions).
      private bool m_bFullRowUpdates = true;

      private SetUpdateStateDelegate m_setUpdateStateDelegate = null;
      private GetHeaderParameterValueDelegate m_getHeaderParameterValueDelegate;

      private bool m_bHasExceededMaxRows = false;
   } // end class OutputComponentInternalUpdates
} // end namespace ZalteRen
