/*
 * Tree node for the classification filter, holding a GICSLow to GICSHigh range, a code and a
 * description, with child nodes kept in an observable collection; it displays as its Description.
 */
using System.Collections.ObjectModel;

namespace WPF.Cmd.SecuritySearch.SecondaryFilter.ClassificationFilter
{
    public class ClassificationFilterModel
    {
        public long GICSLow { get; set; }
        public long GICSHigh { get; set; }
        public string Description { get; set; }
        public string GICSCode { get; set; }
        public ObservableCollection<ClassificationFilterModel> Children { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
