/*
 * Stores one column of typed values for an SdoVariant, with one subclass per field format.
 * SdoVariantFieldBase declares Add, Set and Get overloads for every supported type.
 * SdoVariantFieldData<T> keeps two parallel lists: the values, and a category per row (Value, Null
 * or Empty). It answers any overload with Util.Verify(false, "") unless a subclass overrides it.
 * Each concrete subclass calls Init in its constructor to fix its FieldType and ZalnoroFieldType,
 * then forwards the overloads for its own T to the protected Add, Set and Get helpers. The date
 * and time subclasses share DateTime storage and differ in the format GetDataString uses.
 */
using System;
using System.Collections.Generic;

namespace ZalteRen
{
	/// <summary>
	/// Base class for all SdoVariant field format types
	/// </summary>
	abstract class SdoVariantFieldBase
	{
		/// <summary>
		/// Format reported for this column; in SdoVariantFieldData it is whatever the subclass
		/// passed to Init.
		/// </summary>
		abstract public FieldType FieldType
		{
			get;
		}
		/// <summary>
		/// Second type code kept beside FieldType; several formats share a value here, e.g. Int32,
		/// Date and Time all report CPTYPE_LONG.
		/// </summary>
		abstract public ZalnoroFieldType CPType
		{
			get;
		}
		/// <summary>
		/// Appends one row. A column accepts the overload of its stored type; the generic class
		/// answers every other overload through Util.Verify(false, "").
		/// </summary>
		abstract public void AddData(string strData);
		abstract public void AddData(short sData);
		abstract public void AddData(bool bData);
		abstract public void AddData(float fData);
		abstract public void AddData(double dData);
		abstract public void AddData(int nData);
		abstract public void AddData(byte cData);
		abstract public void AddData(SdoVariant sdoData);
		abstract public void AddData(DateTime dtData);
		abstract public void AddData(long lData);
		abstract public void AddData(byte[] binData);
        /// <summary>
        /// Null and Empty rows both store default(T) and differ only in the category list, so
        /// callers must use IsNull or IsEmpty rather than the value to tell them apart.
        /// </summary>
        abstract public void AddDataNull();
        abstract public void AddDataEmpty();

        /// <summary>
        /// Replaces row nIndex, or appends when nIndex equals the row count.
        /// </summary>
        abstract public void SetData(string strData, int nIndex);
        abstract public void SetData(short sData, int nIndex);
        abstract public void SetData(bool bData, int nIndex);
        abstract public void SetData(float fData, int nIndex);
        abstract public void SetData(double dData, int nIndex);
        abstract public void SetData(int nData, int nIndex);
        abstract public void SetData(byte cData, int nIndex);
        abstract public void SetData(SdoVariant sdoData, int nIndex);
        abstract public void SetData(DateTime dtData, int nIndex);
        abstract public void SetData(long lData, int nIndex);
        abstract public void SetData(byte[] binData, int nIndex);
        abstract public void SetDataNull(int nIndex);
        abstract public void SetDataEmpty(int nIndex);

		/// <summary>
		/// Reads row nIndex into the out parameter; for Null or Empty rows the generic storage
		/// yields default(T).
		/// </summary>
		abstract public void GetData(int nIndex, out string strData);
		abstract public void GetData(int nIndex, out short sData);
		abstract public void GetData(int nIndex, out bool bData);
		abstract public void GetData(int nIndex, out float fData);
		abstract public void GetData(int nIndex, out double dData);
		abstract public void GetData(int nIndex, out int nData);
		abstract public void GetData(int nIndex, out byte cData);
		abstract public void GetData(int nIndex, out SdoVariant sdoData);
		abstract public void GetData(int nIndex, out DateTime dtData);
		abstract public void GetData(int nIndex, out long lData);
		abstract public void GetData(int nIndex, out byte[] binData);
        abstract public string GetDataString(int nIndex);
        abstract public bool IsNull(int nIndex);
        abstract public bool IsEmpty(int nIndex);
		/// <summary>
		/// Number of rows, taken from the value list; the category list is kept at the same length.
		/// </summary>
		abstract public int GetRowCount();
        abstract public void Clear();
        abstract public void RemoveFrom(int nStartIndex, int nElementsToRemove);

	};

	/// <summary>
	/// Since each of these Variant Fields must have an identical implementation of all
	/// methods except for these four, we can use generics to factor here
	/// </summary>
	class SdoVariantFieldData<T> : SdoVariantFieldBase
	{
        /// <summary>
        /// Both codes are set by Init from the subclass constructor; until then they hold the enum
        /// defaults.
        /// </summary>
        FieldType m_fieldType;
        ZalnoroFieldType m_cpType;

		/// <summary>
		/// Parallel lists: index i in both describes row i, and every mutator below changes both at
		/// the same index so their counts stay equal.
		/// </summary>
		private List<T> m_fieldDataValue;
		private List<FieldDataCategory> m_fieldDataCategory;

		public SdoVariantFieldData()
		{
			m_fieldDataValue = new List<T>();
			m_fieldDataCategory = new List<FieldDataCategory>();

		} // ctor

        /// <summary>
        /// Called from each subclass constructor. A base constructor runs before a derived one, so
        /// a subclass of another subclass (e.g. XmlElement over String) calls Init after its parent
        /// did, and its values are the ones kept.
        /// </summary>
        public void Init(FieldType fieldType, ZalnoroFieldType cpType)
        {
            m_fieldType = fieldType;
            m_cpType = cpType;
        }

        public override FieldType FieldType
        {
            get
            {
                return m_fieldType;
            }
        }
        public override ZalnoroFieldType CPType
        {
            get
            {
                return m_cpType;
            }
        }

		/// <summary>
		/// Rejects a type this column does not store; subclasses override only the overloads for
		/// their own T.
		/// </summary>
		public override void AddData(string strData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(short sData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(bool bData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(float fData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(double dData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(int nData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(byte cData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(SdoVariant sdoData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(DateTime dtData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(long lData)
		{
            Util.Verify(false, "");
		}

		public override void AddData(byte[] binData)
		{
            Util.Verify(false, "");
		}

        /// <summary>
        /// Adds a placeholder row holding default(T) tagged Null; that value is null for string and
        /// SdoVariant, and 0 or false for value types.
        /// </summary>
        public override void AddDataNull()
        {
            m_fieldDataValue.Add(default(T));
            m_fieldDataCategory.Add(FieldDataCategory.Null);
        }

        public override void AddDataEmpty()
        {
            m_fieldDataValue.Add(default(T));
            m_fieldDataCategory.Add(FieldDataCategory.Empty);
        }

		/// <summary>
		/// Shared append for the typed overloads; tags the row as Value even when fieldData is
		/// null.
		/// </summary>
		protected void Add(
			T fieldData
			)
		{
			m_fieldDataValue.Add(fieldData);
            m_fieldDataCategory.Add(FieldDataCategory.Value);
		}

        /// <summary>
        /// The SetData overloads follow the AddData pattern: the generic class rejects all of them.
        /// </summary>
        public override void SetData(string strData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(short sData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(bool bData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(float fData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(double dData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(int nData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(byte cData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(SdoVariant sdoData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(DateTime dtData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(long lData, int nIndex)
        {
            Util.Verify(false, "");
        }

        public override void SetData(byte[] binData, int nIndex)
        {
            Util.Verify(false, "");
        }

        /// <summary>
        /// Replace-or-append. When nIndex is inside the list, the old row is removed and the new
        /// one is inserted at the same place; when nIndex equals Count, the insert appends. E.g.
        /// with 3 rows, nIndex 1 replaces row 1 and nIndex 3 gives 4 rows, while nIndex 5 makes
        /// List.Insert throw ArgumentOutOfRangeException.
        /// </summary>
        public override void SetDataNull(int nIndex)
        {
            if (nIndex < m_fieldDataValue.Count)
            {
                m_fieldDataValue.RemoveAt(nIndex);
                m_fieldDataCategory.RemoveAt(nIndex);
            }
            m_fieldDataValue.Insert(nIndex,default(T));
            m_fieldDataCategory.Insert(nIndex, FieldDataCategory.Null);
        }
        /// <summary>
        /// Same replace-or-append steps as SetDataNull, but tags the row Empty.
        /// </summary>
        public override void SetDataEmpty(int nIndex)
        {
            if (nIndex < m_fieldDataValue.Count)
            {
                m_fieldDataValue.RemoveAt(nIndex);
                m_fieldDataCategory.RemoveAt(nIndex);
            }
            m_fieldDataValue.Insert(nIndex, default(T));
            m_fieldDataCategory.Insert(nIndex, FieldDataCategory.Empty);
        }

        /// <summary>
        /// Typed counterpart of SetDataNull used by the subclasses; both removals happen before
        /// both inserts, which keeps the two lists aligned.
        /// </summary>
        protected void Set(
            T fieldData,
            int nIndex
            )
        {
            if (nIndex < m_fieldDataValue.Count)
            {
                m_fieldDataValue.RemoveAt(nIndex);
                m_fieldDataCategory.RemoveAt(nIndex);
            }
            m_fieldDataValue.Insert(nIndex, fieldData);
            m_fieldDataCategory.Insert(nIndex, FieldDataCategory.Value);
        }


        /// <summary>
        /// The out parameter must be assigned on every path, so each rejected GetData sets a fixed
        /// default after the Util.Verify call.
        /// </summary>
        public override void GetData(int nIndex, out string strData)
        {
            Util.Verify(false, "");
            strData = "";
        }

        public override void GetData(int nIndex, out short sData)
        {
            Util.Verify(false, "");
            sData = 0;
        }

        public override void GetData(int nIndex, out bool bData)
        {
            Util.Verify(false, "");
            bData = false;
        }

        public override void GetData(int nIndex, out float fData)
        {
            Util.Verify(false, "");
            fData = 0.0F;
        }

        public override void GetData(int nIndex, out double dData)
        {
            Util.Verify(false, "");
            dData = 0.00D;
        }

        public override void GetData(int nIndex, out int nData)
        {
            Util.Verify(false, "");
            nData = 0;
        }

        public override void GetData(int nIndex, out byte cData)
        {
            Util.Verify(false, "");
            cData = 0;
        }

        public override void GetData(int nIndex, out SdoVariant sdoData)
        {
            Util.Verify(false, "");
            sdoData = null;
        }

        public override void GetData(int nIndex, out DateTime dtData)
        {
            Util.Verify(false, "");
            dtData = DateTime.Now;
        }

        public override void GetData(int nIndex, out long lData)
        {
            Util.Verify(false, "");
            lData = 0;
        }

        public override void GetData(int nIndex, out byte[] binData)
        {
            Util.Verify(false, "");
            binData = null;
        }


        /// <summary>
        /// Returns the stored value without checking the category; an index outside 0..Count-1
        /// makes the list indexer throw ArgumentOutOfRangeException.
        /// </summary>
        protected void Get(
            int nIndex,
            out T data
            )
        {
            data = m_fieldDataValue[nIndex];
        }

        /// <summary>
        /// Requires a non-null value in a row not tagged Null. An Empty string row holds null and
        /// fails the check, while an Empty row of a value type holds 0 or false and passes,
        /// returning e.g. "0".
        /// </summary>
        public override string GetDataString(int nIndex)
        {
            Util.Verify(m_fieldDataValue[nIndex] != null && !IsNull(nIndex), "Internal error: attempting to retrieve a NULL value as a string");
            return m_fieldDataValue[nIndex].ToString();
        }
        /// <summary>
        /// Categories are read by index, so the same range rules as Get apply here and in IsEmpty.
        /// </summary>
        public override bool IsNull(int nIndex)
        {
            return m_fieldDataCategory[nIndex] == FieldDataCategory.Null;
        }

        public override bool IsEmpty(int nIndex)
        {
            return m_fieldDataCategory[nIndex] == FieldDataCategory.Empty;
        }

        public override int GetRowCount()
        {
            return m_fieldDataValue.Count;
        }

        /// <summary>
        /// Empties both lists together; FieldType and CPType keep their values.
        /// </summary>
        public override void Clear()
        {
            m_fieldDataValue.Clear();
            m_fieldDataCategory.Clear();
        }

        /// <summary>
        /// Removes nElementsToRemove rows starting at nStartIndex from both lists. E.g. with 5
        /// rows, start 2 and count 3 leaves rows 0 and 1, while start 2 and count 4 fails the
        /// second check because 6 &gt; 5. On an empty column the first check fails even for a count
        /// of zero.
        /// </summary>
        public override void RemoveFrom(int nStartIndex, int nElementsToRemove)
        {
            Util.Verify(nStartIndex < m_fieldDataValue.Count, "");
            Util.Verify(nStartIndex + nElementsToRemove <= m_fieldDataValue.Count, "");
            m_fieldDataValue.RemoveRange(nStartIndex, nElementsToRemove);
            m_fieldDataCategory.RemoveRange(nStartIndex, nElementsToRemove);
        }
	};


    /// <summary>
    /// String column; also the base of the XML element and binary columns, which reuse its string
    /// storage and overloads.
    /// </summary>
    class SdoVariantFieldStringData : SdoVariantFieldData<string>
    {
        public SdoVariantFieldStringData()
        {
            base.Init(FieldType.String, ZalnoroFieldType.CPTYPE_STRING);
        }

        public override void AddData(string strData)
        {
            base.Add(strData);
        }

        public override void SetData(string strData, int nIndex)
        {
            base.Set(strData, nIndex);
        }

        public override void GetData(int nIndex, out string strData)
        {
            base.Get(nIndex, out strData);
        }
    };

    /// <summary>
    /// Stores strings like its parent but runs Init again, so FieldType reads XMLElement; CPType
    /// stays CPTYPE_STRING.
    /// </summary>
    class SdoVariantFieldXmlElementData : SdoVariantFieldStringData
    {
        public SdoVariantFieldXmlElementData()
        {
            base.Init(FieldType.XMLElement, ZalnoroFieldType.CPTYPE_STRING);
        }
    };

    /// <summary>
    /// Single-byte column reported as CPTYPE_CHAR.
    /// </summary>
    class SdoVariantFieldUnsignedByteData : SdoVariantFieldData<byte>
    {
        public SdoVariantFieldUnsignedByteData()
        {
            base.Init(FieldType.UnsignedByte, ZalnoroFieldType.CPTYPE_CHAR);
        }


        public override void AddData(byte cData)
        {
            base.Add(cData);
        }

        public override void SetData(byte cData, int nIndex)
        {
            base.Set(cData, nIndex);
        }

        public override void GetData(int nIndex, out byte cData)
        {
            base.Get(nIndex, out cData);
        }
    };

    class SdoVariantFieldShortData : SdoVariantFieldData<short>
    {
        public SdoVariantFieldShortData()
        {
            base.Init(FieldType.Int16, ZalnoroFieldType.CPTYPE_SHORT);
        }
        public override void AddData(short sData)
        {
            base.Add(sData);
        }

        public override void SetData(short sData, int nIndex)
        {
            base.Set(sData, nIndex);
        }

        public override void GetData(int nIndex, out short sData)
        {
            base.Get(nIndex, out sData);
        }
    };

    /// <summary>
    /// Stores values as bool but reports them as CPTYPE_SHORT, and also lets them be read as a
    /// short.
    /// </summary>
    class SdoVariantFieldBooleanData : SdoVariantFieldData<bool>
    {
        public SdoVariantFieldBooleanData()
        {
            base.Init(FieldType.Boolean, ZalnoroFieldType.CPTYPE_SHORT);
        }

        public override void AddData(bool bData)
        {
            base.Add(bData);
        }

        public override void SetData(bool bData, int nIndex)
        {
            base.Set(bData, nIndex);
        }

        public override void GetData(int nIndex, out bool bData)
        {
            base.Get(nIndex, out bData);
        }

        /// <summary>
        /// Converts the stored flag: true gives 1 and false gives 0. Null and Empty rows hold
        /// false, so they read as 0.
        /// </summary>
        public override void GetData(int nIndex, out short sData)
        {
            bool bValue = false;
            base.Get(nIndex, out bValue);
            sData = bValue ? (short)1 : (short)0;
        }

    };

    /// <summary>
    /// 32-bit integer column reported as CPTYPE_LONG.
    /// </summary>
    class SdoVariantFieldIntData : SdoVariantFieldData<int>
    {
        public SdoVariantFieldIntData()
        {
            base.Init(FieldType.Int32, ZalnoroFieldType.CPTYPE_LONG);
        }

        public override void AddData(int nData)
        {
            base.Add(nData);
        }

        public override void SetData(int nData, int nIndex)
        {
            base.Set(nData, nIndex);
        }

        public override void GetData(int nIndex, out int nData)
        {
            base.Get(nIndex, out nData);
        }
    };

    /// <summary>
    /// DateTime column. The Time, DateTime, DateTimeMS and TimeMS columns derive from it, inherit
    /// its DateTime overloads and change only the Init values and GetDataString.
    /// </summary>
    class SdoVariantFieldDateData : SdoVariantFieldData<DateTime>
    {
        public SdoVariantFieldDateData()
        {
            base.Init(FieldType.Date, ZalnoroFieldType.CPTYPE_LONG);
        }
        public override void AddData(DateTime dtData)
        {
            base.Add(dtData);
        }

        public override void SetData(DateTime dtData, int nIndex)
        {
            base.Set(dtData, nIndex);
        }

        public override void GetData(int nIndex, out DateTime dtData)
        {
            base.Get(nIndex, out dtData);
        }
        /// <summary>
        /// Checks only the Null category, because a DateTime value is never null; an Empty row
        /// formats default(DateTime). The pattern comes from Util.DateFormatISO8601.
        /// </summary>
        public override string GetDataString(int nIndex)
        {
            Util.Verify(!IsNull(nIndex), "Internal error: SdoVariantFieldDateData attempting to retrieve a NULL value as a string");

            DateTime dtData;
            base.Get(nIndex, out dtData);
            return dtData.ToString(Util.DateFormatISO8601);
        }

    };

    /// <summary>
    /// Same storage and overloads as the date column; GetDataString uses Util.TimeFormatISO8601
    /// instead.
    /// </summary>
    class SdoVariantFieldTimeData : SdoVariantFieldDateData
    {
        public SdoVariantFieldTimeData()
        {
            base.Init(FieldType.Time, ZalnoroFieldType.CPTYPE_LONG);
        }
        public override string GetDataString(int nIndex)
        {
            Util.Verify(!IsNull(nIndex), "Internal error: SdoVariantFieldTimeData attempting to retrieve a NULL value as a string");

            DateTime dtData;
            base.Get(nIndex, out dtData);
            return dtData.ToString(Util.TimeFormatISO8601);
        }
    };

    /// <summary>
    /// 64-bit integer column reported as CPTYPE_LONGLONG.
    /// </summary>
    class SdoVariantFieldLongData : SdoVariantFieldData<long>
    {
        public SdoVariantFieldLongData()
        {
            base.Init(FieldType.Int64, ZalnoroFieldType.CPTYPE_LONGLONG);
        }

        public override void AddData(long lData)
        {
            base.Add(lData);
        }

        public override void SetData(long lData, int nIndex)
        {
            base.Set(lData,nIndex);
        }

        public override void GetData(int nIndex, out long lData)
        {
            base.Get(nIndex,out lData);
        }
    };

    /// <summary>
    /// Single-precision column reported as CPTYPE_FLOAT.
    /// </summary>
    class SdoVariantFieldFloatData : SdoVariantFieldData<float>
    {
        public SdoVariantFieldFloatData()
        {
            base.Init(FieldType.Float, ZalnoroFieldType.CPTYPE_FLOAT);
        }
        public override void AddData(float fData)
        {
            base.Add(fData);
        }

        public override void SetData(float fData, int nIndex)
        {
            base.Set(fData, nIndex);
        }

        public override void GetData(int nIndex, out float fData)
        {
            base.Get(nIndex, out fData);
        }
    };

    /// <summary>
    /// Double-precision column reported as CPTYPE_DOUBLE.
    /// </summary>
    class SdoVariantFieldDoubleData : SdoVariantFieldData<double>
    {
        public SdoVariantFieldDoubleData()
        {
            base.Init(FieldType.Double, ZalnoroFieldType.CPTYPE_DOUBLE);
        }

        public override void AddData(double dData)
        {
            base.Add(dData);
        }

        public override void SetData(double dData, int nIndex)
        {
            base.Set(dData, nIndex);
        }

        public override void GetData(int nIndex, out double dData)
        {
            base.Get(nIndex, out dData);
        }
    };

    /// <summary>
    /// Reported as CPTYPE_DATETIME, unlike Date and Time, which report CPTYPE_LONG; it formats with
    /// Util.DateTimeFormatISO8601.
    /// </summary>
    class SdoVariantFieldDateTimeData : SdoVariantFieldDateData
    {
        public SdoVariantFieldDateTimeData()
        {
            base.Init(FieldType.DateTime, ZalnoroFieldType.CPTYPE_DATETIME);
        }

        public override string GetDataString(int nIndex)
        {
            Util.Verify(!IsNull(nIndex), "Internal error: SdoVariantFieldDateTimeData attempting to retrieve a NULL value as a string");

            DateTime dtData;
            base.Get(nIndex, out dtData);
            return dtData.ToString(Util.DateTimeFormatISO8601);
        }
    };

    /// <summary>
    /// Same as the DateTime column apart from its FieldType and the format
    /// Util.DateTimeMSFormatISO8601.
    /// </summary>
    class SdoVariantFieldDateTimeMSData : SdoVariantFieldDateData
    {
        public SdoVariantFieldDateTimeMSData()
        {
            base.Init(FieldType.DateTimeMS, ZalnoroFieldType.CPTYPE_DATETIME);
        }

        public override string GetDataString(int nIndex)
        {
            Util.Verify(!IsNull(nIndex), "Internal error: SdoVariantFieldDateTimeMSData attempting to retrieve a NULL value as a string");

            DateTime dtData;
            base.Get(nIndex, out dtData);
            return dtData.ToString(Util.DateTimeMSFormatISO8601);
        }
    };

    /// <summary>
    /// Time column reported as CPTYPE_DATETIME and formatted with Util.TimeMSFormatISO8601.
    /// </summary>
    class SdoVariantFieldTimeMSData : SdoVariantFieldDateData
    {
        public SdoVariantFieldTimeMSData()
        {
            base.Init(FieldType.TimeMS, ZalnoroFieldType.CPTYPE_DATETIME);
        }

        public override string GetDataString(int nIndex)
        {
            Util.Verify(!IsNull(nIndex), "Internal error: SdoVariantFieldTimeMSData attempting to retrieve a NULL value as a string");

            DateTime dtData;
            base.Get(nIndex, out dtData);
            return dtData.ToString(Util.TimeMSFormatISO8601);
        }
    };



    /// <summary>
    /// Column of nested SdoVariant values reported as CPTYPE_SDO; the inherited GetDataString
    /// returns the nested value's ToString.
    /// </summary>
    class SdoVariantFieldDictionaryData : SdoVariantFieldData<SdoVariant>
    {
        public SdoVariantFieldDictionaryData()
        {
            base.Init(FieldType.Dictionary, ZalnoroFieldType.CPTYPE_SDO);
        }

        public override void AddData(SdoVariant sdoData)
        {
            base.Add(sdoData);
        }

        public override void SetData(SdoVariant sdoData, int nIndex)
        {
            base.Set(sdoData,nIndex);
        }

        public override void GetData(int nIndex, out SdoVariant sdoData)
        {
            base.Get(nIndex, out sdoData);
        }
    };

    /// <summary>
    /// Keeps its data as strings through the inherited string overloads while reporting
    /// Base64Binary and CPTYPE_BINARY; the byte[] overloads are still rejected.
    /// </summary>
    class SdoVariantFieldBinaryData : SdoVariantFieldStringData
    {
        public SdoVariantFieldBinaryData()
        {
            base.Init(FieldType.Base64Binary, ZalnoroFieldType.CPTYPE_BINARY);
        }
    };

} // end namespace
