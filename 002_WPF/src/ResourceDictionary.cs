using System.Collections.ObjectModel;
using System.Reflection;

namespace WPF
{
    /// <summary>
    /// Resource dictionary that does not merge designer-only resources.
    /// </summary>
    public class ResourceDictionary : System.Windows.ResourceDictionary
    {
        private readonly NoopResourceDictionary _noopMergedDictionaries = new NoopResourceDictionary();

        public ResourceDictionary()
        {
            // The private merged-dictionary field is replaced by reflection so that every merge
            // goes through the filter below. If the field is not found, merging works as in the
            // base class.
            FieldInfo mergedField = typeof(System.Windows.ResourceDictionary).GetField("_mergedDictionaries", BindingFlags.Instance | BindingFlags.NonPublic);
            if (mergedField != null)
            {
                mergedField.SetValue(this, _noopMergedDictionaries);
            }
        }

        private class NoopResourceDictionary : ObservableCollection<System.Windows.ResourceDictionary>
        {
            protected override void InsertItem(int index, System.Windows.ResourceDictionary item)
            {
                // designer resources are skipped at run time
                if (item.GetType() == typeof(DesignerResource))
                {
                    // Only the exact DesignerResource type is dropped; subclasses of it still
                    // merge.
                    return;
                }
                base.InsertItem(index, item);
            }
        }
    }
}

namespace WPF
{
    /// <summary>
    /// A dictionary of resources that only the designer needs; WPF.ResourceDictionary does not
    /// merge it at run time.
    /// </summary>
    public class DesignerResource : System.Windows.ResourceDictionary
    {
    }
}
