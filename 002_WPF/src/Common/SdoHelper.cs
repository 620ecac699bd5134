/*
 * Helpers that copy rows between an SDO and observable collections, and read single values from an
 * SDO, through its ReflectTo, ReflectFrom and GetAt calls.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.ObjectModel;

namespace WPF.Common
{
	public static class SdoHelper
	{
		public static void ReflectObservableCollectionFromSdoField<T>(this ObservableCollection<T> collection, SDO data, SdoField field, Func<SDO, int, bool> pred = null) where T : new()
		{
			// Each row that passes pred, or every row when pred is null, becomes a new T filled by
			// ReflectTo and appended. Existing items are kept.
			for(int i = 0; i < data.GetRowCount(field); i ++)
			{
				if(pred == null || pred(data, i))
				{
					T obj = new T();
					data.ReflectTo(obj, i);
					collection.Add(obj);
				}
			}
		}
		public static void ReflectSdoFieldFromObservableCollection<T>(this SDO data, ObservableCollection<T> collection) where T : new()
		{
			// Item i is written to row i, so the order of the collection sets the order of the
			// rows.
			for(int i = 0; i < collection.Count; i ++)
				data.ReflectFrom(collection[i], i);
		}
		public static SDO GetMetaData(SDO data)
			// GET THE METADATA QSDO
		{
			SDO metaData = null;
			// The metadata SDO is read from row 0 of the HelperObj field.
			data.GetAt<SDO>(SdoField.HelperObj, 0, out metaData);
			return metaData;
		}

		public static T Query<T>(this SDO sdo, SdoField field, int row = 0, T defaultVal = default(T))
		{
			T val = defaultVal;
			sdo.GetAt<T>(field, row, out val);
			return val;
		}
	}
}
