/*
 * Managed wrappers over the terminal's native SDO objects and related native types, with all
 * native work done through Module1 calls. NativeObjectWrapper, CWordArrayWrapper and
 * CSecNavEditWrapper each hold a raw pointer plus an ownership flag, and only an owning wrapper
 * releases the pointer on Dispose. SDO reads and writes single fields by field and row. Its
 * ReflectTo and ReflectFrom walk an object's SDOFieldAttribute and SDOCollectionAttribute
 * properties to move a whole object, such as Request with its Security and Watchlist lists,
 * between the object and consecutive rows. SDORow exposes one row as an indexer, filling gaps from
 * an optional SDOFieldTypeMap and raising PropertyChanged on writes, and FieldEnumerator walks
 * that row's fields. SecNavEdit passes a new SDO to the native editor and, on success, reflects it
 * into a Request, while ZalnoroTraceListener forwards trace text to the native tracer.
 */
#pragma warning disable

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics
{
	/// <summary>
	/// The topic ids of the terminal's SDOs, numbered from 30000, clear of the ids that the code
	/// states (casts such as (SdoTopic)2361).
	/// </summary>
	public enum SdoTopic : ushort
	{
		/// <summary>
		/// Each value is a ushort, the width that SDO.Topic reads and writes, so any ushort can be
		/// cast in even when it has no member here.
		/// </summary>
		AdditionalSecuritySearchInfoRequest = 30000,
		AdditionalSecuritySearchInfoResponse = 30001,
		CMD_TOPIC_SCREEN_WORKSPACE = 30002,
		COMMANDCONTRACT = 30003,
		CONTEXT_EVENT = 30004,
		CmdCommand = 30005,
		CmdExpand = 30006,
		CmdWorkspaceInitial = 30007,
		DDE = 30008,
		Depth = 30009,
		DepthUICmds = 30010,
		DragAndDrop = 30011,
		EXPORTWORKSPACE = 30012,
		ErrPacket = 30013,
		FIELD_CMD_WATCHLISTS = 30014,
		FilterSetToCookie = 30015,
		GICSSEARCH_LEVELS = 30016,
		GLOBAL_GET_PAGE = 30017,
		GLOBAL_RESULT_ERROR = 30018,
		IMPORTWORKSPACE = 30019,
		MarketDataExchangesData = 30020,
		ORDER_LOAD_SECURITY_ARGS = 30021,
		PersistentValuesForNiid = 30022,
		Quote = 30023,
		QuoteData = 30024,
		QuotePrice = 30025,
		QuotePriceHSF = 30026,
		RegionToCountryDictionary = 30027,
		SDT_IRESSID_MIGRATION_DONE = 30028,
		SDT_IRESSID_MIGRATION_STATUS = 30029,
		SDT_IRESSID_NAV = 30030,
		SECTYPEGROUP_GET_TYPES = 30031,
		SECURITIES_SEARCH_DEFAULT_GET_TYPES = 30032,
		SECURITY_CLASSIFICATION_BASED_ON_GICS_CODE = 30033,
		SEC_SEARCH_ADV_CONFIG_SETTING = 30034,
		SEC_SEARCH_ADV_GRID_SELECTION_CHANGE = 30035,
		SEC_SEARCH_FORMAT_ACTION = 30036,
		SEC_SEARCH_GUI_OPERATION = 30037,
		SEC_SEARCH_LAUNCH = 30038,
		SEC_SEARCH_SEARCH_CBO_ERROR_DATA = 30039,
		SEC_SEARCH_SECURITY_GUESS = 30040,
		SEC_SEARCH_SECURITY_GUESS_RES = 30041,
		SYSTEM_WATCHLIST_CATEGORIESGET_TYPE = 30042,
		SecInfoCompanyFinancialFilterTopic = 30043,
		SecuritySearchForWatchlists = 30044,
		TOPIC_DEPTH = 30045,
		TOPIC_NOTIFY = 30046,
		TOPIC_QUOTE_RESPONSE = 30047,
		TimeSeries = 30048,
		TimeSeriesData = 30049,
		WORKSPACE = 30050,
		WORKSPACEDELETE = 30051,
		WORKSPACEPREVIEW = 30052,
		WORKSPACERESPONSE = 30053,
		WPFAction = 30054,
		WPFAlertToolTip = 30055,
		WPFClickReport = 30056,
		WPFInteractWithAlert = 30057,
		WPFOpenContextMenu = 30058,
		WPFReportToolTip = 30059,
		WatchListSearchResults = 30060,
		WatchlistImport = 30061,
		WlCategoryCountrySort = 30062,
		WlCategorySecTypeSort = 30063,
		WorkspaceTemplate = 30064,
		topicCFD_MR_CHANGE_TIME = 30065,
		topicCFD_MR_GET_TIME = 30066,
		topicCFD_MR_GET_TIME_CHANGE = 30067,
		topicCFD_MR_GET_TIME_RANGE = 30068,
		wmtTopFirstQuote = 30069,
		SSWCH_TOPIC_STATUS_CHANGE = 30070,
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
    /// <summary>
    /// Holds only a private constructor, so no instance can be created from outside the class.
    /// </summary>
    public class WPFHelpers
    {
        private WPFHelpers() { }
    }
}

namespace ATL
{
	/// <summary>
	/// Four bytes laid out in sequence to match a native string; in this code it is only handled
	/// through pointers passed to Module1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	public struct NativeString
	{
		/// <summary>
		/// Copies by calling Module1.NativeStringAssign on the two addresses, not by copying the
		/// struct's four bytes.
		/// </summary>
		public static unsafe void CopyFrom(NativeString* destination, NativeString* source)
		{
			Module1.NativeStringAssign(destination, source);
		}

		/// <summary>
		/// Hands the string to Module1.NativeStringDestroy; the struct's own four bytes still
		/// belong to the caller, such as the local in ZalnoroTraceListener.Write.
		/// </summary>
		public static unsafe void Free(NativeString* target)
		{
			Module1.NativeStringDestroy(target);
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
    /// <summary>
    /// Static pass-throughs to Module1; the private constructor keeps the class from being
    /// instantiated.
    /// </summary>
    public class AccessWrapper
    {
        private AccessWrapper() { }

        /// <summary>
        /// The data sources of an exchange, from the terminal's access tables.
        /// </summary>
        public static bool GetDataSourceSet(string exchange, ref string[] dataSources)
        {
            // Returns Module1's result unchanged; because dataSources is passed by ref, the call
            // can replace the array the caller handed in.
            return Module1.GetDataSourceSet(exchange, ref dataSources);
        }

        /// <summary>
        /// Whether the exchange@dataSource is merged into another data source.
        /// </summary>
        public static bool IsMerged(string exchangeAndDataSource)
        {
            return Module1.IsMerged(exchangeAndDataSource);
        }

        /// <summary>
        /// The description of a data source of an exchange.
        /// </summary>
        public static bool GetDataSourceDesc(string exchange, string dataSource, out string description)
        {
            // description is an out parameter and is assigned even when the call returns false, so
            // check the result before using it.
            return Module1.GetDataSourceDesc(exchange, dataSource, out description);
        }
    }
}

namespace msclr.interop
{
	/// <summary>
	/// Base of the marshalling holders below; its only state is the static _Needs_Context flag,
	/// which starts as true.
	/// </summary>
	internal class context_node_base
	{
		public context_node_base()
		{
		}

		public static bool _Needs_Context = true;
	}

	/// <summary>
	/// Collects objects in _clean_up_list and disposes them together when the context is disposed.
	/// </summary>
	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		private void _cleanup()
		{
			// Walks the list in insertion order and disposes only items that implement
			// IDisposable; the list is not cleared, so a second call disposes the same items
			// again.
			foreach (object item in _clean_up_list)
			{
				IDisposable disposable = item as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose (disposing true) runs the cleanup; the false path does
			// nothing.
			if (disposing)
			{
				_cleanup();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Holds a raw byte pointer that Dispose hands to Module1.FreeBlock.
	/// </summary>
	internal class ReleasableNativePointer : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		private unsafe void _cleanup()
		{
			Module1.FreeBlock((void*)_ptr);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				Module1.FreeBlock((void*)_ptr);
			}
			else
			{
				_cleanup();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Copies a managed string into unmanaged memory for native code and frees that copy when
	/// disposed.
	/// </summary>
	internal class HGlobalStringHolder : context_node_base, IDisposable
	{
		private IntPtr _ip;

		public unsafe HGlobalStringHolder(char** _to_object, string _from_object)
		{
			// StringToHGlobalUni allocates a null-terminated UTF-16 copy and its address is
			// written through _to_object, so the caller's pointer is usable only until this holder
			// is disposed.
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
		}

		private void _cleanup()
		{
			// The zero check covers a null source string, for which StringToHGlobalUni returns
			// IntPtr.Zero and allocates nothing.
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			_cleanup();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public class ZalnoroTraceLevels
	{
		public static string Warning;

		static ZalnoroTraceLevels()
		{
			// Warning is assigned before Module1.btd is called, so the field already holds its
			// text while that call runs.
			Warning = "Warning";
			Module1.btd();
		}

		public ZalnoroTraceLevels()
		{
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public partial class ZalnoroTraceListener : TraceListener
	{
		/// <summary>
		/// "All" is the listener's name; m_dwLevel starts with every bit set and is the mask passed
		/// to both IsTraceEnabled and TraceLine.
		/// </summary>
		public ZalnoroTraceListener() : base("All")
		{
			m_dwLevel = uint.MaxValue;
		}

		uint m_dwLevel;
		int  m_nLevel;

		public override void WriteLine(string message)
		{
			// Forwards to Write without appending a line break, so WriteLine and Write produce the
			// same trace output.
			Write(message);
		}

		/// <summary>
		/// Hands the text to the terminal's tracer when tracing is on for this listener's levels.
		/// </summary>
		public override unsafe void Write(string message)
		{
			// Checking first skips building the native string when tracing is off for this mask.
			if (Module1.IsTraceEnabled(m_dwLevel) == 0)
			{
				return;
			}
			ATL.NativeString line;
			// The managed string is pinned only while NativeStringConstruct reads it; after that
			// the native copy is used.
			fixed (char* text = message)
			{
				Module1.NativeStringConstruct(&line, text);
			}
			// The finally destroys the native string even when TraceLine throws.
			try
			{
				Module1.TraceLine(m_dwLevel, &line);
			}
			finally
			{
				Module1.NativeStringDestroy(&line);
			}
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public partial class NativeObjectWrapper : IDisposable
	{
		/// <summary>
		/// Raw pointer to the native SDO; m_bDelete records whether this wrapper owns it.
		/// </summary>
		unsafe Zalnoro.CSDO* m_pWrappedObject;
		bool m_bDelete;

		/// <summary>
		/// With bDelete true the wrapper owns nativeObj and Dispose destroys and frees it; with
		/// false the caller keeps ownership, as SDORow does for its SDO's object.
		/// </summary>
		public unsafe NativeObjectWrapper(Zalnoro.CSDO* nativeObj, bool bDelete)
		{
			m_pWrappedObject = nativeObj;
			m_bDelete = bDelete;
		}

		public virtual unsafe IntPtr GetHandle()
		{
			// After Dispose this returns IntPtr.Zero, because _cleanup nulls the pointer.
			return new IntPtr(m_pWrappedObject);
		}

		public unsafe Zalnoro.CSDO* GetWrappedObject()
		{
			return m_pWrappedObject;
		}

		/// <summary>
		/// Deletes the native SDO when this wrapper owns it.
		/// </summary>
		private unsafe void _cleanup()
		{
			if (m_bDelete && m_pWrappedObject != null)
			{
				// SdoDestroy runs before FreeBlock, so the object is torn down while its memory
				// still exists.
				Module1.SdoDestroy(m_pWrappedObject);
				Module1.FreeBlock(m_pWrappedObject);
			}
			// Nulled even for non-owning wrappers, so later calls see a null pointer and a second
			// Dispose does nothing.
			m_pWrappedObject = null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			_cleanup();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public partial class SDO : NativeObjectWrapper
	{
		/// <summary>
		/// Wraps an existing native SDO; pass bDelete false when another wrapper or native code
		/// owns it.
		/// </summary>
		public unsafe SDO(Zalnoro.CSDO* sdo, bool bDelete) : base(sdo, bDelete)
		{
		}

		/// <summary>
		/// A new, empty native SDO that this wrapper owns.
		/// </summary>
		public unsafe SDO() : base(Module1.SdoCreate(), true)
		{
		}

		/// <summary>
		/// A copy of sdo's native SDO that this wrapper owns.
		/// </summary>
		public unsafe SDO(SDO sdo) : base(Module1.SdoClone(sdo.GetWrappedObject()), true)
		{
		}

		/// <summary>
		/// The first row, from startRow on, whose value of f equals data; -1 when there is none.
		/// </summary>
		public int Find<T>(SdoField f, T data, int startRow)
		{
			// Rows are counted for f alone and rows where GetAt fails are skipped. Example: f has
			// 4 rows and startRow is 1, so rows 1, 2 and 3 are checked and a match in row 3
			// returns 3; a startRow of 4 or more returns -1 without reading anything.
			int rows = GetRowCount(f);
			for (int row = startRow; row < rows; row++)
			{
				T value;
				if (GetAt<T>(f, row, out value) && Equals(value, data))
				{
					return row;
				}
			}
			return -1;
		}

		// The SDO topic is stored as the ushort at offset 6.
		public unsafe SdoTopic Topic
		{
			get
			{
				Zalnoro.CSDO* sdo = GetWrappedObject();
				return (SdoTopic)(*(ushort*)((byte*)sdo + 6));
			}
			// The setter writes the same two bytes, so any ushort, listed in SdoTopic or not,
			// round-trips through Topic.
			set
			{
				*(ushort*)((byte*)GetWrappedObject() + 6) = (ushort)value;
			}
		}

		public unsafe void AppendSdoAt(int nIdx, SDO rhs)
		{
			// Passes nIdx and rhs's native SDO to Module1.bvp with fixed trailing arguments 0, 0
			// and false; rhs's wrapper and ownership flag are left unchanged.
			Module1.bvp(GetWrappedObject(), nIdx, rhs.GetWrappedObject(), 0, 0, false);
		}

		public unsafe int GetRowCount(SdoField field)
		{
			// The count is per field, so two fields of one SDO can report different counts; Find
			// uses the count of the field it searches.
			return Module1.bvd(GetWrappedObject(), (ushort)field, 0);
		}

		public unsafe int GetMaxRowCount()
		{
			// Unlike GetRowCount it takes no field, so the count comes from the SDO as a whole.
			return Module1.bvb(GetWrappedObject(), 0);
		}

		public void ReflectTo(object obj, int row)
		{
			// row is the first row used for obj; items of its collection properties go to the rows
			// after it (see ReflectSingleObjectAsRow).
			ReflectSingleObjectAsRow(obj, row, ReflectionDirection.To);
		}

		public void ReflectFrom(object obj, int row)
		{
			ReflectSingleObjectAsRow(obj, row, ReflectionDirection.From);
		}

		public unsafe bool GetAt(SdoField f, int row, out decimal result)
		{
			// Reads the field as a double and converts it; Convert.ToDecimal rounds to 15
			// significant digits, so a stored 0.1 comes back as exactly 0.1m. A miss returns false
			// with result 0.
			object value = Module1.avt(GetWrappedObject(), f, row, typeof(double));
			if (value != null)
			{
				result = Convert.ToDecimal((double)value);
				return true;
			}
			result = default(decimal);
			return false;
		}

		public unsafe bool GetAt<T>(SdoField f, int row, out T result)
		{
			// Enums are read as their underlying type and rebuilt: for a byte-based enum,
			// Module1.avt is asked for a byte and a boxed 2 becomes the member with value 2
			// through Enum.ToObject. Any other value must come back boxed as exactly T, or the
			// unboxing cast throws InvalidCastException.
			Type type = typeof(T);
			Type storedType;
			if (type.IsEnum)
			{
				storedType = Enum.GetUnderlyingType(type);
			}
			else
			{
				storedType = type;
			}
			object value = Module1.avt(GetWrappedObject(), f, row, storedType);
			if (value != null)
			{
				if (type.IsEnum)
				{
					result = (T)Enum.ToObject(typeof(T), value);
				}
				else
				{
					result = (T)value;
				}
				return true;
			}
			// A missing value returns false with result at T's default: 0, null or the enum's zero
			// value.
			result = default(T);
			return false;
		}

		public unsafe void SetAtGrow<T>(SdoField f, int row, T value, bool padNulls)
		{
			// A fresh SdoSetStruct is built on each call and passed to Module1.azj with the boxed
			// value; padNulls is forwarded as given.
			object boxed = value;
			Zalnoro.CSDO* sdo = GetWrappedObject();
			SdoSetStruct setter = new SdoSetStruct();
			Module1.azj(setter, sdo, f, row, boxed, padNulls);
		}

		public unsafe void SetAtGrow<T>(SdoField f, int row, T value)
		{
			// Same as the overload above with padNulls fixed to false.
			object boxed = value;
			Zalnoro.CSDO* sdo = GetWrappedObject();
			SdoSetStruct setter = new SdoSetStruct();
			Module1.azj(setter, sdo, f, row, boxed, false);
		}

		public unsafe void Add<T>(SdoField f, T value)
		{
			// Uses SdoAddStruct with Module1.azk, with a fixed 0 before the value and false after
			// it.
			object boxed = value;
			Zalnoro.CSDO* sdo = GetWrappedObject();
			SdoAddStruct adder = new SdoAddStruct();
			Module1.azk(adder, sdo, f, 0, boxed, false);
		}

		public unsafe int Encode(ATL.NativeString* cstr)
		{
			// Writes into the caller's native string using EncodeType.String; the int result comes
			// straight from Module1.bvm.
			return Module1.bvm(GetWrappedObject(), cstr, Zalnoro.CSDO.EncodeType.String, 0, 0, 0);
		}

		public unsafe int ClearField(SdoField f)
		{
			// Passes the field id as a ushort with two zero arguments and returns Module1.bve's
			// result unchanged.
			return Module1.bve(GetWrappedObject(), (ushort)f, 0, 0);
		}

		public unsafe bool op_Equality(SDO rhs)
		{
			// A null rhs gives false. Two wrappers holding the same non-null native pointer are
			// equal without a native call; otherwise Module1.SdoEquals decides.
			if ((object)rhs != null)
			{
				Zalnoro.CSDO* self = GetWrappedObject();
				Zalnoro.CSDO* other = rhs.GetWrappedObject();
				if (other != null && self == other)
				{
					return true;
				}
				return Module1.SdoEquals(self, other);
			}
			return false;
		}

		public int Find<T>(SdoField f, T data)
		{
			// Searches from row 0.
			return this.Find<T>(f, data, 0);
		}

		public override unsafe bool Equals(object obj)
		{
			// The type test is exact, so an object of a class derived from SDO never counts as
			// equal here; otherwise the same pointer-then-SdoEquals rule as op_Equality applies.
			if (obj != null && obj.GetType() == typeof(SDO))
			{
				SDO rhs = (SDO)obj;
				Zalnoro.CSDO* self = GetWrappedObject();
				Zalnoro.CSDO* other = rhs.GetWrappedObject();
				if (other != null && self == other)
				{
					return true;
				}
				return Module1.SdoEquals(self, other);
			}
			return false;
		}

		private unsafe void ReflectSingleObjectAsRow(object obj, int row, ReflectionDirection dir)
		{
			// Properties are handled in GetProperties order. A property with neither
			// SDOCollectionAttribute nor SDOFieldAttribute is skipped, and having more than one
			// attribute of either kind throws ApplicationException.
			if (obj == null)
			{
				throw new ArgumentNullException("obj cannot be null.");
			}
			Zalnoro.CSDO* sdo = GetWrappedObject();
			PropertyInfo[] properties = obj.GetType().GetProperties();
			for (int i = 0; i < properties.Length; i++)
			{
				PropertyInfo property = properties[i];
				Type propertyType = property.PropertyType;
				object[] collectionAttributes = property.GetCustomAttributes(typeof(SDOCollectionAttribute), true);
				if (collectionAttributes.Length > 0)
				{
					// The property's own type must implement IList; an array such as Security[]
					// qualifies because arrays do.
					if ((object)propertyType.GetInterface(typeof(IList).FullName) == null)
					{
						throw new ApplicationException("SDOCollectionAttribute was applied to a property that is not an IList.");
					}
					if (collectionAttributes.Length > 1)
					{
						throw new ApplicationException("A property may only have one SDOCollectionAttribute.");
					}
					SDOCollectionAttribute collectionAttribute = (SDOCollectionAttribute)collectionAttributes[0];
					// From: item n is reflected at row + n, so with row 2 and three items the
					// items use rows 2, 3 and 4; a null list is skipped.
					if (dir == ReflectionDirection.From)
					{
						IList items = (IList)property.GetValue(obj, null);
						if (items != null)
						{
							for (int n = 0; n < items.Count; n++)
							{
								ReflectSingleObjectAsRow(items[n], n + row, ReflectionDirection.From);
							}
						}
					}
					else
					{
						// Otherwise the item count is the row count of LengthField, for example
						// the SecurityCode rows for Request.Securities.
						int count = Module1.bvd(sdo, (ushort)collectionAttribute.LengthField, 0);
						object[] args = null;
						// A type with a default constructor is built empty and one with an int
						// constructor gets count; with neither, args stays null and CreateInstance
						// looks for a parameterless constructor.
						if (Module1.HasDefaultConstructor(propertyType))
						{
							args = null;
						}
						else if (Module1.HasIntConstructor(propertyType))
						{
							args = new object[] { count };
						}
						IList list = (IList)Activator.CreateInstance(propertyType, args);
						Type containedType = collectionAttribute.ContainedType;
						for (int n = 0; n < count; n++)
						{
							// Each item comes from the contained type's public parameterless
							// constructor and is then reflected at row + n in the same direction.
							object item = Activator.CreateInstance(containedType, false);
							ReflectSingleObjectAsRow(item, n + row, dir);
							// A list built with count already has count slots, so each one is
							// assigned; a list built empty starts at Count 0, so each item is
							// added and a List<Security> grows to count entries.
							if (n >= list.Count)
							{
								list.Add(item);
							}
							else
							{
								list[n] = item;
							}
						}
						// The new list replaces the property's value; the old value is never read.
						property.SetValue(obj, list, null);
					}
				}
				else
				{
					object[] fieldAttributes = property.GetCustomAttributes(typeof(SDOFieldAttribute), true);
					if (fieldAttributes.Length > 1)
					{
						throw new ApplicationException("A property may only have one SDOFieldAttribute.");
					}
					if (fieldAttributes.Length != 0)
					{
						// Only the field id and its data pointer are found here; the copy in
						// either direction is left to TransferProperty, which gets the property's
						// declared type.
						ushort fieldId = (ushort)((SDOFieldAttribute)fieldAttributes[0]).Field;
						Zalnoro.CPData* data = Module1.GetFieldData(sdo, fieldId);
						Module1.TransferProperty(property, obj, fieldId, sdo, data, row, dir, propertyType);
					}
				}
			}
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	/// <summary>
	/// Base of the two property attributes that ReflectSingleObjectAsRow looks for; as it is
	/// abstract, only its subclasses can be applied.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public abstract class SDOAttribute : Attribute
	{
		public SDOAttribute() { }
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	/// <summary>
	/// Whether reflection copies an object's SDO fields into the SDO (To) or out of it (From).
	/// </summary>
	public enum ReflectionDirection
	{
		To,
		From
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	/// <summary>
	/// One property for each of the eight Mock enum types, each bound by SDOFieldAttribute to its
	/// own test field.
	/// </summary>
	internal class MockReflectorEnum
	{
		private MockSByteEnum m_prop1;
		private MockInt16Enum m_prop2;
		private MockInt32Enum m_prop3;
		private MockInt64Enum m_prop4;
		private MockByteEnum m_prop5;
		private MockUInt16Enum m_prop6;
		private MockUInt32Enum m_prop7;
		private MockUInt64Enum m_prop8;

		[SDOField(SdoField.TestSByteEnum)]
		public MockSByteEnum prop1
		{
			get { return m_prop1; }
			set { m_prop1 = value; }
		}

		[SDOField(SdoField.TestInt16Enum)]
		public MockInt16Enum prop2
		{
			get { return m_prop2; }
			set { m_prop2 = value; }
		}

		[SDOField(SdoField.TestInt32Enum)]
		public MockInt32Enum prop3
		{
			get { return m_prop3; }
			set { m_prop3 = value; }
		}

		[SDOField(SdoField.TestInt64Enum)]
		public MockInt64Enum prop4
		{
			get { return m_prop4; }
			set { m_prop4 = value; }
		}

		[SDOField(SdoField.TestByteEnum)]
		public MockByteEnum prop5
		{
			get { return m_prop5; }
			set { m_prop5 = value; }
		}

		[SDOField(SdoField.TestUInt16Enum)]
		public MockUInt16Enum prop6
		{
			get { return m_prop6; }
			set { m_prop6 = value; }
		}

		[SDOField(SdoField.TestUInt32Enum)]
		public MockUInt32Enum prop7
		{
			get { return m_prop7; }
			set { m_prop7 = value; }
		}

		[SDOField(SdoField.TestUInt64Enum)]
		public MockUInt64Enum prop8
		{
			get { return m_prop8; }
			set { m_prop8 = value; }
		}

		public MockReflectorEnum()
		{
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	[AttributeUsage(AttributeTargets.Property)]
	public class SDOFieldAttribute : SDOAttribute
	{
		private SdoField m_field;

		public SDOFieldAttribute(SdoField field)
		{
			m_field = field;
		}

		public SDOFieldAttribute(ushort field)
		{
			// The ushort form lets an attribute name a field id with no SdoField member; the cast
			// keeps any value.
			m_field = (SdoField)field;
		}

		public SdoField Field
		{
			get { return m_field; }
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	[AttributeUsage(AttributeTargets.Property)]
	public class SDOCollectionAttribute : SDOAttribute
	{
		private SdoField m_lengthField;

		private Type m_containedType;

		/// <summary>
		/// lengthField's row count sets how many items are read back; containedType needs a public
		/// parameterless constructor, because the non-From path creates each item with
		/// Activator.CreateInstance.
		/// </summary>
		public SDOCollectionAttribute(SdoField lengthField, Type containedType)
		{
			m_lengthField = lengthField;
			m_containedType = containedType;
		}

		public SdoField LengthField
		{
			get { return m_lengthField; }
		}

		public Type ContainedType
		{
			get { return m_containedType; }
		}
	}
}

namespace testing.@internal
{
	/// <summary>
	/// 28 bytes laid out to match a native type; copying goes through Module1.awh rather than a
	/// managed struct copy.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct CodeLocation
	{
		public static unsafe void CopyFrom(CodeLocation* destination, CodeLocation* source)
		{
			Module1.awh(destination, source);
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	/// <summary>
	/// Fluent registry of each field's expected type and fallback value, read by SDORow's indexer.
	/// </summary>
	public class SDOFieldTypeMap
	{
		private Dictionary<SdoField, SDOFieldTypeMap.TypeAndDefaultValue> m_fieldTypeMap;

		internal class TypeAndDefaultValue
		{
			public Type m_type;

			public object m_defaultValue;

			public TypeAndDefaultValue()
			{
			}
		}

		public SDOFieldTypeMap()
		{
			m_fieldTypeMap = new Dictionary<SdoField, SDOFieldTypeMap.TypeAndDefaultValue>();
		}

		public SDOFieldTypeMap Field<T>(SdoField f, T defaultValue)
		{
			// Registering the same field twice throws InvalidOperationException. The method
			// returns this, so calls chain, as in new
			// SDOFieldTypeMap().Field(SdoField.CodeChangeNotify, false).Field(...).
			if (m_fieldTypeMap.ContainsKey(f))
			{
				throw new InvalidOperationException();
			}
			SDOFieldTypeMap.TypeAndDefaultValue entry = new SDOFieldTypeMap.TypeAndDefaultValue();
			entry.m_type = typeof(T);
			entry.m_defaultValue = defaultValue;
			m_fieldTypeMap.Add(f, entry);
			return this;
		}

		internal SDOFieldTypeMap.TypeAndDefaultValue Get(SdoField f)
		{
			// Returns null for a field never registered, which SDORow treats as no type and no
			// default.
			SDOFieldTypeMap.TypeAndDefaultValue entry = null;
			m_fieldTypeMap.TryGetValue(f, out entry);
			return entry;
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public partial class CWordArrayWrapper : IDisposable
	{
		/// <summary>
		/// Raw pointer to a native word array; m_bDelete records whether this wrapper owns it.
		/// </summary>
		unsafe CWordArray* m_pWrappedObject;
		bool m_bDelete;

		public unsafe CWordArrayWrapper(CWordArray* nativeObj, bool bDelete)
		{
			m_pWrappedObject = nativeObj;
			m_bDelete = bDelete;
		}

		public virtual unsafe IntPtr GetHandle()
		{
			return new IntPtr(m_pWrappedObject);
		}

		public unsafe CWordArray* GetWrappedObject()
		{
			return m_pWrappedObject;
		}

		/// <summary>
		/// Deletes the native array when this wrapper owns it.
		/// </summary>
		private unsafe void _cleanup()
		{
			if (m_bDelete && m_pWrappedObject != null)
			{
				// DestroyObject runs on the pointer viewed as CObject before FreeBlock releases
				// its memory.
				Module1.DestroyObject((CObject*)m_pWrappedObject);
				Module1.FreeBlock(m_pWrappedObject);
			}
			m_pWrappedObject = null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			_cleanup();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	/// <summary>
	/// Walks field ids through the native array that it owns and releases on Dispose.
	/// </summary>
	public class FieldEnumerator : CWordArrayWrapper, IEnumerator
	{
		int m_nFieldIndex;

		/// <summary>
		/// Enumerates the fields of the row's SDO, from a native field list that it owns.
		/// </summary>
		public unsafe FieldEnumerator(SDORow row) : base(Module1.SdoFieldList(row.GetWrappedObject()), true)
		{
			// Reset puts the index at -1, so the first MoveNext lands on element 0.
			Reset();
		}

		public virtual void Reset()
		{
			m_nFieldIndex = -1;
		}

		public virtual unsafe bool MoveNext()
		{
			// Increments first, then compares with the count read as an int at byte offset 8 of
			// the native array; for a count of 3, calls return true at 0, 1 and 2 and false at 3.
			m_nFieldIndex = m_nFieldIndex + 1;
			CWordArray* fields = GetWrappedObject();
			return m_nFieldIndex < *(int*)((byte*)fields + 8);
		}

		/// <summary>
		/// The field at the enumerator's position, read from the native array's data pointer at
		/// byte offset 4 (the layout that MoveNext reads the count from).
		/// </summary>
		public virtual unsafe object Current
		{
			get
			{
				CWordArray* fields = GetWrappedObject();
				return (SdoField)(*(ushort**)((byte*)fields + 4))[m_nFieldIndex];
			}
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public class SDOFieldChangedEventArgs : PropertyChangedEventArgs
	{
		SdoField m_field;

		/// <summary>
		/// "Item[]" is the property name WPF bindings watch for indexer changes, so every binding
		/// on row[...] refreshes; Field tells handlers which field changed.
		/// </summary>
		public SDOFieldChangedEventArgs(SdoField field) : base("Item[]")
		{
			m_field = field;
		}

		public SdoField Field
		{
			get { return m_field; }
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	/// <summary>
	/// Exposes one row of an SDO as an indexer, an enumeration of its fields and change
	/// notifications.
	/// </summary>
	public class SDORow : NativeObjectWrapper, IEnumerable, INotifyPropertyChanged
	{
		private PropertyChangedEventHandler m_propertyChanged;

		private int m_nRow;

		private SDO m_sdo;

		private SDOFieldTypeMap m_typeMap;

		/// <summary>
		/// Row nRow of sdo; typeMap (may be null) gives the fields' types and default values.
		/// </summary>
		public unsafe SDORow(SDO sdo, int nRow, SDOFieldTypeMap typeMap) : base(sdo.GetWrappedObject(), false)
		{
			m_sdo = sdo;
			m_nRow = nRow;
			m_typeMap = typeMap;
		}

		public virtual event PropertyChangedEventHandler PropertyChanged
		{
			// Synchronized locks this instance around add and remove, so concurrent subscriptions
			// don't lose each other.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(m_propertyChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(m_propertyChanged, value);
			}
		}

		protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Copying to a local first means a handler removed on another thread between the check
			// and the call can't leave a null delegate to invoke.
			PropertyChangedEventHandler handler = m_propertyChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public object this[string index]
		{
			get
			{
				// Enum.Parse is case-sensitive and throws ArgumentException for a name SdoField
				// lacks; numeric strings such as "12" are also accepted.
				return this[(SdoField)Enum.Parse(typeof(SdoField), index)];
			}
		}

		public unsafe object this[SdoField index]
		{
			get
			{
				Type type = null;
				object defaultValue = null;
				SDOFieldTypeMap typeMap = m_typeMap;
				if (typeMap != null)
				{
					SDOFieldTypeMap.TypeAndDefaultValue entry = typeMap.Get(index);
					if (entry != null)
					{
						type = entry.m_type;
						defaultValue = entry.m_defaultValue;
					}
				}
				// Without a type map entry, type stays null and Module1.avt is called with a null
				// type.
				object value = Module1.avt(GetWrappedObject(), index, m_nRow, type);
				// Example: a field registered with Field(SdoField.CodeChangeNotify, false) and
				// missing from this row returns false; an unregistered missing field returns null.
				if (value == null)
				{
					return defaultValue;
				}
				return value;
			}
			set
			{
				// Writes with the last argument false, then raises PropertyChanged on every set,
				// whether or not the value differed.
				Module1.SetSdoField(GetWrappedObject(), index, m_nRow, value, false);
				raise_PropertyChanged(this, new SDOFieldChangedEventArgs(index));
			}
		}

		public int Row
		{
			get { return m_nRow; }
		}

		public virtual IEnumerator GetEnumerator()
		{
			// Each call builds a FieldEnumerator owning a fresh native field list; foreach
			// disposes it because it implements IDisposable, and other callers must call Dispose
			// to free the list.
			return new FieldEnumerator(this);
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public class Security
	{
		private string m_dataSource;
		private string m_dataSourceBoard;
		private string m_exchange;
		private string m_securityCode;

		/// <summary>
		/// Copies the four strings field by field.
		/// </summary>
		public Security(Security rhs)
		{
			m_securityCode = rhs.m_securityCode;
			m_exchange = rhs.m_exchange;
			m_dataSource = rhs.m_dataSource;
			m_dataSourceBoard = rhs.m_dataSourceBoard;
		}

		public Security()
		{
		}

		[SDOField(SdoField.SecurityCode)]
		public string SecurityCode
		{
			get { return m_securityCode; }
			set { m_securityCode = value; }
		}

		[SDOField(SdoField.Exchange)]
		public string Exchange
		{
			get { return m_exchange; }
			set { m_exchange = value; }
		}

		[SDOField(SdoField.DataSource)]
		public string DataSource
		{
			get { return m_dataSource; }
			set { m_dataSource = value; }
		}

		[SDOField(SdoField.DataSourceBoard)]
		public string DataSourceBoard
		{
			get { return m_dataSourceBoard; }
			set { m_dataSourceBoard = value; }
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public class Watchlist
	{
		private string m_watchlist;

		public Watchlist(Watchlist rhs)
		{
			m_watchlist = rhs.m_watchlist;
		}

		public Watchlist()
		{
		}

		[SDOField(SdoField.WatchlistName)]
		public string WatchlistName
		{
			get { return m_watchlist; }
			set { m_watchlist = value; }
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public class Request
	{
		private Security[] m_securities;
		private Watchlist[] m_watchlists;
		private bool m_codeChangeNotify;

		public Request(Request rhs)
		{
			// Copies the array references, so the copy and rhs share the same Securities and
			// Watchlists arrays.
			m_securities = rhs.m_securities;
			m_watchlists = rhs.m_watchlists;
			m_codeChangeNotify = rhs.m_codeChangeNotify;
		}

		public Request()
		{
		}

		/// <summary>
		/// Securities' count comes from the SecurityCode rows and each Security is read from its
		/// own row; Watchlists uses the WatchlistName rows the same way.
		/// </summary>
		[SDOCollection(SdoField.SecurityCode, typeof(Security))]
		public Security[] Securities
		{
			get { return m_securities; }
			set { m_securities = value; }
		}

		[SDOCollection(SdoField.WatchlistName, typeof(Watchlist))]
		public Watchlist[] Watchlists
		{
			get { return m_watchlists; }
			set { m_watchlists = value; }
		}

		[SDOField(SdoField.CodeChangeNotify)]
		public bool CodeChangeNotify
		{
			get { return m_codeChangeNotify; }
			set { m_codeChangeNotify = value; }
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public partial class CSecNavEditWrapper : IDisposable
	{
		unsafe CSecNavEdit* m_pWrappedObject;
		bool m_bDelete;

		/// <summary>
		/// With bDelete true, Dispose frees secNavEdit; with false the caller keeps it.
		/// </summary>
		public unsafe CSecNavEditWrapper(CSecNavEdit* nativeObj, bool bDelete)
		{
			m_pWrappedObject = nativeObj;
			m_bDelete = bDelete;
		}

		public virtual unsafe IntPtr GetHandle()
		{
			return new IntPtr(m_pWrappedObject);
		}

		public unsafe CSecNavEdit* GetWrappedObject()
		{
			return m_pWrappedObject;
		}

		/// <summary>
		/// Frees the native editor when this wrapper owns it.
		/// </summary>
		private unsafe void _cleanup()
		{
			if (m_bDelete && m_pWrappedObject != null)
			{
				Module1.FreeBlock(m_pWrappedObject);
			}
			m_pWrappedObject = null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			_cleanup();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace ZALNORO.Client.Core.Cmd.Managed
{
	public class SecNavEdit : CSecNavEditWrapper
	{
		public unsafe SecNavEdit(CSecNavEdit* secNavEdit, bool bDelete) : base(secNavEdit, bDelete)
		{
		}

		public unsafe bool GetReqData(Request request)
		{
			// The SDO is new and owned by its wrapper; only a non-zero result from Module1.bvw
			// leads to reflecting the SDO's row 0 into request, and on zero request is left
			// untouched.
			SDO sdo = new SDO();
			if (Module1.bvw(GetWrappedObject(), sdo.GetWrappedObject()) != 0)
			{
				sdo.ReflectTo(request, 0);
				return true;
			}
			return false;
		}

		public unsafe bool BuildRequest(Request request)
		{
			// Same flow as GetReqData, with Module1.bvv in place of bvw.
			SDO sdo = new SDO();
			if (Module1.bvv(GetWrappedObject(), sdo.GetWrappedObject()) != 0)
			{
				sdo.ReflectTo(request, 0);
				return true;
			}
			return false;
		}
	}
}

namespace std
{
	[NativeCppClass]
	internal struct NativeHandle
	{
		/// <summary>
		/// Empty body: copying this type does nothing.
		/// </summary>
		public static unsafe void CopyFrom(NativeHandle* destination, NativeHandle* source)
		{
		}
	}
}
