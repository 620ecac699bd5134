/*
 * Sorts an ObservableCollection in place with Move calls rather than replacing it, so bound views
 * receive move notifications.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System;

namespace WPF.Common
{
    static class Extensions
    {
        public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
        {
            var sorted = collection.OrderBy(x => x).ToList();
            for (int i = 0; i < sorted.Count(); i++)
                collection.Move(collection.Skip(i).ToList().IndexOf(sorted[i]) + i, i);
        }
    }
}
