/*
 * Keeps a classification tree built from a GICS levels response and syncs the filter's chosen
 * classification with it. OnData rebuilds the nested ClassificationFilterModel collections,
 * PostInjection subscribes SelectionChanged to the injected FilterProperties, and SelectionChanged
 * finds a code in the tree and raises SelectItem. SelectedItemCommand sends user picks to
 * OnSelectedItem, which stores them in FilterProperties and refreshes SelectedText.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WPF.Common;
using WPF.Controls;
using WPF.Cmd.SecuritySearch;
using System.Linq;
using Topics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic;

namespace WPF.Cmd.SecuritySearch.SecondaryFilter.ClassificationFilter
{
    public class ClassificationFilterViewModel : ViewModelBase, ISelectSearchableCombo, IInjectEvents
    {
        /// <summary>
        /// Null during construction; the first code that uses it is PostInjection.
        /// </summary>
        [Injectable]
        public SecuritySearchFilterProperties FilterProperties { get; internal set; }
        
        public ICommand SelectedItemCommand { get; internal set; }
        public event OnSelectItemHandler SelectItem;

        protected void SelectedItemsChanged(object selectedItem)
        {
            if (SelectItem != null)
                SelectItem(selectedItem);
        }

        public ObservableCollection<ClassificationFilterModel> ClassificationCollection { get; set; }

        public string SelectedText { get; internal set; }
        
        public ClassificationFilterViewModel()
        {
            ClassificationCollection = new ObservableCollection<ClassificationFilterModel>();
            SelectedText = "";
            // Every parameter, null included, goes to OnSelectedItem, which decides whether it is
            // a classification.
            SelectedItemCommand = new DelegateCommand<object>(val => { OnSelectedItem(val); });
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            if ((Topics)sdo.Topic == Topics.GICSSEARCH_LEVELS)
            {
                // Each response replaces the whole tree; rows must come depth-first, parent before
                // children and starting with a top-level code, since placement depends on the
                // previous row's level.
                ClassificationCollection.Clear();

                // newCol receives the current row; col1 is the children list made for the latest
                // row; col2 and col3 keep the level-1 and level-2 sibling lists so later rows can
                // climb back to them.
                ObservableCollection<ClassificationFilterModel> newCol = null;
                ObservableCollection<ClassificationFilterModel> col1 = null;
                ObservableCollection<ClassificationFilterModel> col2 = null;
                ObservableCollection<ClassificationFilterModel> col3 = null;
                int nPrevLevel = 0;
                for (int idx = 0; idx < sdo.GetRowCount(SdoField.GICS_LEVEL_STR); ++idx)
                {
                    long lGICSLowCode = SdoHelper.Query<long>(sdo, SdoField.GICS_LEVEL_CODE_STR, idx);
                    long lGICSHighCode = lGICSLowCode;                    
                    string strGICSCode = SdoHelper.Query<string>(sdo, SdoField.GICS_LEVEL_STR, idx, "");
                    string strGICSWithDigitsOnly = Regex.Match(strGICSCode, @"\d+").Value;
                    string strGICSWithLettersOnly = Regex.Replace(strGICSCode, "[^a-zA-Z&\\s]", string.Empty).Trim();

                    // Depth comes from trailing zeros: a multiple of 1000000 is level 0, of 100000
                    // level 1, of 1000 level 2, else level 3; GICSHigh adds 999999, 9999, 99 or
                    // nothing, so 10000000 spans to 10999999.
                    if ((lGICSLowCode % 1000000) == 0)
                    {
                        nPrevLevel = 0;
                        lGICSHighCode += 999999;
                        newCol = ClassificationCollection;
                        col1 = new ObservableCollection<ClassificationFilterModel>();
                    }
                    else if ((lGICSLowCode % 100000) == 0)
                    {
                        // Example: after top row 10000000 with children A, row 10100000 goes into
                        // A and saves it as col2; a level-1 row that follows deeper rows returns
                        // to col2.
                        if (nPrevLevel == 0)
                        {
                            newCol = col1;
                            col2 = newCol;
                        }
                        else if (nPrevLevel > 1)
                            newCol = col2;

                        nPrevLevel = 1;
                        lGICSHighCode += 9999;
                        col1 = new ObservableCollection<ClassificationFilterModel>();
                    }
                    else if ((lGICSLowCode % 1000) == 0)
                    {
                        if (nPrevLevel == 1)
                        {
                            newCol = col1;
                            col3 = newCol;
                        }
                        else if (nPrevLevel > 2)
                            newCol = col3;

                        nPrevLevel = 2;
                        lGICSHighCode += 99;
                        col1 = new ObservableCollection<ClassificationFilterModel>();
                    }
                    else
                    {
                        // Level-3 rows are leaves: they get null Children and share one list until
                        // a higher level appears.
                        if (nPrevLevel == 2)
                            newCol = col1;
                        nPrevLevel = 3;
                        col1 = null;
                    }

                    newCol.Add(new ClassificationFilterModel { GICSCode = strGICSWithDigitsOnly, Description = strGICSWithLettersOnly, GICSLow = lGICSLowCode, GICSHigh = lGICSHighCode, Children = col1 });
                }
            }

            return true;
        }

        /// <summary>
        /// FilterProperties is first available here, so the event subscription cannot move to the
        /// constructor.
        /// </summary>
        void IInjectEvents.PostInjection()
        {
            FilterProperties.SelectionEvent += new SecuritySearchFilterProperties.RequestSelection(SelectionChanged);
        }

        /// <summary>
        /// Drops trailing 00 pairs when every leading pair starts with 1-9, so 45102000 becomes
        /// 451020; input failing the pattern, such as an odd digit count, is returned unchanged.
        /// </summary>
        public static string GetGICSValidDigitsOnly(string strGICSCodeRaw)
        {
            //GICSs format: 02305050102030
            Regex GICSCodeReg = new Regex(@"^((?>[1-9]\d)+)(?:00)*$");
            //match just once
            Match GICSCodeMatch = GICSCodeReg.Match(strGICSCodeRaw);

            if (!GICSCodeMatch.Success)
                return strGICSCodeRaw;

            return GICSCodeMatch.Groups[1].Value;
        }

        private void SelectionChanged(SDO sdo)
        {
            if ((Topics)sdo.Topic == Topics.SECURITY_CLASSIFICATION_BASED_ON_GICS_CODE)
            {//from the underlying code          
                string strGICSCode = GetGICSValidDigitsOnly(SdoHelper.Query<int>(sdo, SdoField.GICS_FIELD).ToString());
                if (strGICSCode.Length > 0)
                {
                    //for each root, recursively - children && children...
                    List<ClassificationFilterModel> treeList = ClassificationCollection.ToList();
                    // Breadth-first: Count() is re-read each pass, so children appended during the
                    // loop are visited too; the first matching node is raised and the search
                    // stops.
                    for (int i = 0; i < treeList.Count(); i++)
                    {
                        if (treeList[i].GICSCode == strGICSCode)
                        {
                            SelectedItemsChanged(treeList[i]);
                            return;
                        }
                        if (treeList[i].Children != null)
                            treeList.AddRange(treeList[i].Children);//get more children
                    }
                }
            }
        }

        void OnSelectedItem(object selItem)
        {
            // Anything other than a ClassificationFilterModel, null included, clears the
            // selection.
            if (selItem is ClassificationFilterModel)
            {//if new selected item found from select searchable combo
                FilterProperties.SelectedClassification = selItem as ClassificationFilterModel;
                SelectedText = FilterProperties.SelectedClassification.Description;
            }
            else
            {//if selected item not found
                FilterProperties.SelectedClassification = null;
                SelectedText = "";
            }
            // SelectedText's setter does not notify, so both branches announce the change here.
            RaisePropertyChanged("SelectedText");
        }
    }
}
