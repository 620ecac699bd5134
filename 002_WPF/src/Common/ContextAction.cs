/*
 * Holds a named command and a brush icon as one bindable item. Each setter calls the inherited
 * SetField with the property name as a string, so renaming a property means updating that string
 * too.
 */
using System.Windows.Media;

namespace WPF.Common
{
    public class ContextAction : ViewModelBase
    {
        #region Private Declarations
        private string _Name = "";
        private DelegateCommand _Action;
        private Brush _Icon;
        #endregion

        #region Public Properties
        public string Name
        {
            get { return _Name; }
            set { SetField(ref _Name, value, "Name"); }
        }

        public DelegateCommand Action
        {
            get { return _Action; }
            set { SetField(ref _Action, value, "Action"); }
        }

        public Brush Icon
        {
            get { return _Icon; }
            set { SetField(ref _Icon, value, "Icon"); }
        }
        #endregion
    }
}
