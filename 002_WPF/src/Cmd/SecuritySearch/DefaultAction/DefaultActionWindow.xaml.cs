/*
 * Modal picker for a default action. The combo box lists the given names, and Save returns true
 * and updates selectedDA only when a name other than the current one is chosen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace WPF.Cmd.SecuritySearch.DefaultAction
{
    /// <summary>
    /// Interaction logic for DefaultActionWindow.xaml
    /// </summary>
    public partial class DefaultActionWindow : Window
    {
        private List<string> _actionNames;
        public String selectedDA { get; set; }
        public DefaultActionWindow(List<string> actions, string da)
        {
            selectedDA = da;
            _actionNames = actions;
            DataContext = _actionNames;
            InitializeComponent();
            // FindIndex gives -1 when the current action is not in the list, which leaves nothing
            // selected, so Save then just closes.
            comboBoxAction.SelectedIndex = _actionNames.FindIndex(t => t == da);
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (comboBoxAction.SelectedIndex >= 0 && _actionNames[comboBoxAction.SelectedIndex] != selectedDA)
            {
                selectedDA = _actionNames[comboBoxAction.SelectedIndex];
                this.DialogResult = true;
            }
            this.Close();

        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
