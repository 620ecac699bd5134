/*
 * Fills the currency list from SECURITY_SEARCH_FILTER data and mirrors the user's picks into
 * FilterProperties.SelectedCurrency. The view's select and deselect commands add or remove a row's
 * Currency code there. Each change then rebuilds SelectedText, a comma-joined summary of every
 * selected code. FilterProperties is injected after construction, and the commands read it only
 * when they run.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WPF.Common;
using SecuritySearchFields = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;

namespace WPF.Cmd.SecuritySearch.SecondaryFilter.CurrencyFilter
{
    public class CurrencyFilterViewModel : ViewModelBase
    {
        #region Properties
        [Injectable]
        public SecuritySearchFilterProperties FilterProperties { get; internal set; }

        public ObservableCollection<CurrencyFilterModel> CurrencyCollection { get; set; } = new ObservableCollection<CurrencyFilterModel>();

        /// <summary>
        /// Comma-joined selected codes, for example "USD,AUD". It starts empty and only
        /// GenerateSelectedText rebuilds it.
        /// </summary>
        public string SelectedText { get; internal set; } = "";

        public ICommand SelectedItemCommand { get; internal set; }
        public ICommand DeselectedItemCommand { get; internal set; }
        #endregion

        #region Constructor
        public CurrencyFilterViewModel()
        {
            SelectedItemCommand = new DelegateCommand<object>((val) =>
            {
                OnSelectedItem(val);
            });
            DeselectedItemCommand = new DelegateCommand<object>((val) =>
            {
                OnDeselectedItem(val);
            });
        }
        #endregion

        #region Components
        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            switch ((TopicType)sdo.Topic)
            {
                case TopicType.SECURITY_SEARCH_FILTER:
                    // The list is rebuilt from scratch for each filter topic, so old rows never
                    // linger. Selections already held in FilterProperties are not cleared here.
                    CurrencyCollection.Clear();
                    // The row count comes from the EXCHANGE_ID field. Each other field is read per
                    // row, with 0 or an empty string as the default when absent.
                    for (int currRow = 0; currRow < sdo.GetRowCount((SdoField)SecuritySearchFields.EXCHANGE_ID); ++currRow)
                    {
                        // Any positive type labels the row "Majors". Zero, a negative value, or a
                        // missing value (read as 0) labels it "Minors".
                        int majorminortype = SdoHelper.Query<int>(sdo, (SdoField)SecuritySearchFields.EXCHANGE_MAJOR_MINOR_TYPE, currRow, 0);
                        CurrencyCollection.Add(new CurrencyFilterModel()
                        {
                            Currency = SdoHelper.Query<string>(sdo, (SdoField)SecuritySearchFields.EXCHANGE_ID, currRow, ""),
                            MajorMinorType = majorminortype,
                            MajorMinor = (majorminortype>0?"Majors":"Minors"),
                            Description = SdoHelper.Query<string>(sdo, (SdoField)SecuritySearchFields.EXCHANGE_NAME, currRow, "")
                        });
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        #endregion
        #region Helpers
        private void OnSelectedItem(object selItem)
        {
            // Anything that is not a CurrencyFilterModel is ignored, including a null command
            // parameter.
            if (selItem is CurrencyFilterModel)
            {
                FilterProperties.SelectedCurrency.Add((selItem as CurrencyFilterModel).Currency);
                GenerateSelectedText();
            }
        }

        private void OnDeselectedItem(object deselItem)
        {
            if (deselItem is CurrencyFilterModel)
            {
                FilterProperties.SelectedCurrency.Remove((deselItem as CurrencyFilterModel).Currency);
                GenerateSelectedText();
            }
        }

        private void GenerateSelectedText()
        {
            // The text is reset, then rebuilt in collection order. Selecting USD and then AUD
            // gives "USD,AUD". While the text is still empty, the next code is taken without a
            // comma.
            SelectedText = "";
            foreach (string curSel in FilterProperties.SelectedCurrency)
            {
                if (string.IsNullOrEmpty(SelectedText))
                    SelectedText = curSel;
                else
                    SelectedText = SelectedText + "," + curSel;
            }
            // SelectedText's setter does not notify, so the change is raised by hand here.
            RaisePropertyChanged("SelectedText");
        }
        #endregion
    }
}
