/*
 * Extension that returns the value stored for a key. When the key is absent, it creates a new
 * TValue, stores it under that key and returns it, so later calls return that same instance.
 */
using System.Collections.Generic;

namespace WPF.Common
{
	public static class DictionaryExtensions
	{
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> map, TKey key) where TValue : new()
		{
			TValue value = new TValue ();
			if (map.ContainsKey (key))
				value = map [key];
			else {
				value = new TValue ();
				map.Add (key, value);
			}
			return value;
		}
	}
}
