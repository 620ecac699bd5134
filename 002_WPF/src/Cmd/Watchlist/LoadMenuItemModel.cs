/*
 * Holds one entry of a watchlist load menu: its code, description and type, plus the caller's load
 * and delete actions wrapped as commands. The full constructor shows the delete button for every
 * type except SYSTEM, while the parameterless constructor leaves all properties at their defaults.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WPF.Common;

namespace WPF.Cmd.Watchlist
{
    public class LoadMenuItemModel
    {
        public LoadMenuItemModel()
        {
        }

        public LoadMenuItemModel(WLTYPE type, string wlCode,string description,Action<Object> load, Action<Object> delete)
        {
            WlType = type;
            // Hidden keeps the delete button's layout space, unlike Collapsed.
            if (type == WLTYPE.SYSTEM)        
                HiddenDelete = Visibility.Hidden;
            else
                HiddenDelete = Visibility.Visible;


            Description = description;
            WlCode = wlCode;

            LoadWlCode = new RelayCommand(load);
            DeleteWlCode = new RelayCommand(delete);
        }



        public string WlCode { get; set; }

        public Visibility HiddenDelete { get; set; }

        public WLTYPE WlType { get; set; }

        public string Description { get; set; }

        public ICommand LoadWlCode { get; set; }

        public ICommand DeleteWlCode { get; set; }
    }
}
