/*
 * Holds the list of server methods as an SdoVariant table and answers whether a method name may be
 * requested as historical data, updates or both. The first instance builds a 17-column
 * ComponentMetaData under a lock and keeps it in a static field shared by every instance.
 * SetMethodsData loads a response into a per-instance SdoVariant using that layout. IsMethodValid
 * and IsFullRowUpdates then scan that table row by row with case-insensitive name matches, so
 * SetMethodsData must be called before them; IsAvailable reports whether it has been.
 */
using System;

namespace ZalteRen
{
    class ServerMethodsMetaData
    {
        /// <summary>
        /// The null check inside the lock ensures that concurrent first constructions build the
        /// layout once; later instances reuse it.
        /// </summary>
        public ServerMethodsMetaData()
        {
            lock (s_componentMetaDataLock)
            {
                if (s_componentMetaData == null)
                {
                    s_componentMetaData = new ComponentMetaData();

                    // Column names come from the ServerMethodsMetaDataColumn enum names, the same
                    // strings the lookups below pass to Get.
                    s_componentMetaData.AddField(4980,ServerMethodsMetaDataColumn.ServiceName.ToString(),FieldType.String,false,true, 1000, 0, false, false);
                    s_componentMetaData.AddField(4979, ServerMethodsMetaDataColumn.CategoryName.ToString(), FieldType.String, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(4969, ServerMethodsMetaDataColumn.MethodName.ToString(), FieldType.String, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(4974, ServerMethodsMetaDataColumn.ParameterCount.ToString(), FieldType.Int32, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(5999, ServerMethodsMetaDataColumn.ColumnCount.ToString(), FieldType.Int32, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(4977, ServerMethodsMetaDataColumn.Summary.ToString(), FieldType.String, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(4978, ServerMethodsMetaDataColumn.Description.ToString(), FieldType.String, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(2001, ServerMethodsMetaDataColumn.Version.ToString(), FieldType.String, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(7233, ServerMethodsMetaDataColumn.Deprecated.ToString(), FieldType.Boolean, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(5861, ServerMethodsMetaDataColumn.Hidden.ToString(), FieldType.Boolean, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(5425, ServerMethodsMetaDataColumn.ShowSize.ToString(), FieldType.Boolean, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(3678, ServerMethodsMetaDataColumn.SupportsUpdates.ToString(), FieldType.Boolean, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(6699, ServerMethodsMetaDataColumn.UpdatesOnly.ToString(), FieldType.Boolean, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(6693, ServerMethodsMetaDataColumn.UpdatesMethod.ToString(), FieldType.String, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(4663, ServerMethodsMetaDataColumn.SdoTopic.ToString(), FieldType.String, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(1781, ServerMethodsMetaDataColumn.SdoSubTopic.ToString(), FieldType.Int32, false, true, 1000, 0, false, false);
                    s_componentMetaData.AddField(60, ServerMethodsMetaDataColumn.FullRowUpdates.ToString(), FieldType.Boolean, false, true, 1000, 0, false, false);
            
                } // if
            }// lock
        } // ctor

        public bool IsAvailable()
        {
            return m_methodsData != null;
        }

        /// <summary>
        /// Each call builds a fresh SdoVariant, replacing any previous table, and reads the
        /// response through the shared column layout.
        /// </summary>
        public void SetMethodsData(object methodsData)
        {
            m_methodsData = new SdoVariant();
            m_methodsData.AddResponseData(methodsData, s_componentMetaData, null);
        }
        /// <summary>
        /// Builds a bit mask from every matching row and tests it against reqDataType. E.g. rows
        /// Foo (SupportsUpdates false) and Foo plus the suffix give Historical | Updates = 3.
        /// HistoricalOnly and UpdatesOnly then return true, and any other request returns false,
        /// because bit 4 is set only by a row with SupportsUpdates true.
        /// </summary>
        public bool IsMethodValid(string strMethodName, RequestDataType reqDataType)
		{
			MethodAllowedRequestDataType allowedRequestType = MethodAllowedRequestDataType.Invalid;

			// The updates ("s") versions of a method name are rejected
			// since they are not in the methods list at all
			if (strMethodName.EndsWith(Util.UpdatesSuffix, false, null))
			{
				return false;
			}

			// Find the mask value of what is allowed (historical or updates or both)
			int nRowCount = m_methodsData.GetMaxRows();
			for (int nRow = 0; nRow < nRowCount; nRow++)
			{
				// Check for Historical
				if(string.Compare(strMethodName, (string)m_methodsData.Get(ServerMethodsMetaDataColumn.MethodName.ToString(), nRow), true) == 0)
				{
					object oUpdatesOnly = m_methodsData.Get(ServerMethodsMetaDataColumn.UpdatesOnly.ToString(), nRow);
					if(oUpdatesOnly != null && (bool)oUpdatesOnly)
					{
						// Method only supports updates
						continue;
					}

					// Method supports Historical
					allowedRequestType |= MethodAllowedRequestDataType.Historical;
					// A missing SupportsUpdates value counts as false, and the scan continues, so
					// a later suffix-named row can still add the Updates bit.
					object oSupportsUpdates = m_methodsData.Get(ServerMethodsMetaDataColumn.SupportsUpdates.ToString(), nRow);
					if(oSupportsUpdates == null || !(bool)oSupportsUpdates)
					{
						// Method does not support updates
						continue;
					}

					// Method supports updates
					allowedRequestType |= MethodAllowedRequestDataType.Updates | MethodAllowedRequestDataType.HistoricalAndUpdates;
					// All three bits are set at this point, so no later row can change the result
					// and the scan stops.
					break;
				}
				// Check for Updates
				else if(string.Compare(strMethodName + Util.UpdatesSuffix, (string)m_methodsData.Get(ServerMethodsMetaDataColumn.MethodName.ToString(), nRow), true) == 0)
				{
					allowedRequestType |= MethodAllowedRequestDataType.Updates;
				}
			}

			// Check whether the method is valid
			if(reqDataType == RequestDataType.HistoricalOnly)
			{
				return (allowedRequestType & MethodAllowedRequestDataType.Historical) == MethodAllowedRequestDataType.Historical;
			}
			else if(reqDataType == RequestDataType.UpdatesOnly)
			{
				return (allowedRequestType & MethodAllowedRequestDataType.Updates) == MethodAllowedRequestDataType.Updates;
			}
			else
			{
				// Any request type other than the two above needs the separate
				// HistoricalAndUpdates bit; having both Historical and Updates is not enough.
				return (allowedRequestType & MethodAllowedRequestDataType.HistoricalAndUpdates) == MethodAllowedRequestDataType.HistoricalAndUpdates;
			}
		}
		/// <summary>
		/// Looks up the row named with the updates suffix and returns false only when its
		/// FullRowUpdates value is present and false; a missing row or a missing value gives true.
		/// </summary>
		public bool IsFullRowUpdates(string strMethodName)
		{
			string strMethodNameWithUpdates = strMethodName + Util.UpdatesSuffix;

			int nRowCount = m_methodsData.GetMaxRows();
			for(int nRow = 0; nRow < nRowCount; nRow++)
			{
				if(string.Compare(strMethodNameWithUpdates, (string)m_methodsData.Get(ServerMethodsMetaDataColumn.MethodName.ToString(), nRow), true) == 0)
				{
					// Found the method name
					object oFullRowUpdates = m_methodsData.Get(ServerMethodsMetaDataColumn.FullRowUpdates.ToString(), nRow);
					return oFullRowUpdates == null || (bool)oFullRowUpdates;
				}
			}
			return true;
		}
		/// <summary>
		/// HistoricalAndUpdates is its own bit (4), not the union of Historical and Updates (3).
		/// </summary>
		[Flags]
		private enum MethodAllowedRequestDataType
		{
			Invalid = 0,
			Historical = 1,
			Updates = 2,
			HistoricalAndUpdates = 4,
		};

        /// <summary>
        /// Built once by the first constructor and shared by all instances; the lock object guards
        /// that first build.
        /// </summary>
        private static ComponentMetaData s_componentMetaData = null;
        private static object s_componentMetaDataLock = new object();

        private SdoVariant m_methodsData;
    } // end ServerMethodsMetaData
} // end namespace
