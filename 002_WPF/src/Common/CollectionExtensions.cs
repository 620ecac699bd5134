/*
 * Extension that appends an item only when Contains finds no equal item already in the collection.
 */
using System;
using System.Collections.ObjectModel;

namespace WPF.Common
{
	public static class CollectionExtensions
	{
		public static void AddWithoutDuplicates<T>(this ObservableCollection<T> collection, T Key) where T : IComparable
		{
			if (!collection.Contains (Key))
				collection.Add (Key);
		}
	}
}
