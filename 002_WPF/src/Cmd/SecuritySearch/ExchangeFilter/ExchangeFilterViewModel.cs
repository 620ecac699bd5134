/*
 * Keeps the exchange filter for security search in step with server data and the user's choices.
 * OnData fills ExchangeCollection from an exchanges data reply, and SelectionChanged reads a
 * persisted exchange list, then preselects the exchanges it finds in that collection. The select
 * and deselect handlers keep FilterProperties.SelectedExchange current. SetAsDefault sends the
 * current selection to be stored and caches a copy in DefaultSelection. IsDefaultSelected reports
 * whether the live selection equals that cache, ignoring order.
 */
#region Imports
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using WPF.Common;

#endregion

namespace WPF.Cmd.SecuritySearch.ExchangeFilter
{
    /// <summary>
    /// One exchange row from the server; ToString returns the exchange code, so anything formatting
    /// the object as text shows the code.
    /// </summary>
    public class ExchangeFilterModel
    {
        public string Exchange { get; set; }
        public string Description { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Filled from the DisplayFlag field, 0 when that field is missing.
        /// </summary>
        public int Priority { get; set; }

        public override string ToString()
        {
            return Exchange;
        }
    }

    public class ExchangeFilterViewModel : PrimaryFilterViewModel
    {

        public ObservableCollection<ExchangeFilterModel> ExchangeCollection { get; set; } = new ObservableCollection<ExchangeFilterModel>();

        /// <summary>
        /// Last known default selection: refilled by SelectionChanged from persisted values and
        /// replaced by SetAsDefault.
        /// </summary>
        private ObservableCollection<string> DefaultSelection = new ObservableCollection<string>();

        public ExchangeFilterViewModel()
        { }
        /// <summary>
        /// Both lists are sorted before SequenceEqual, so order is ignored but duplicates count:
        /// selection {B, A} against default {A, B} gives true. An empty selection always gives
        /// false, even when the default is empty too.
        /// </summary>
        private void UpdateDefaultSelection()
        {
            if (FilterProperties.SelectedExchange.Count > 0)
                IsDefaultSelected = FilterProperties.SelectedExchange.OrderBy(i => i).SequenceEqual(DefaultSelection.OrderBy(i => i));
            else
                IsDefaultSelected = false;
            RaisePropertyChanged("IsDefaultSelected");
        }

        protected override void SetAsDefault()
        {
            ZALNORO.Client.Core.Cmd.Managed.SDO viewInteropSdo = new ZALNORO.Client.Core.Cmd.Managed.SDO();
            // Topic FilterSetToCookie plus the exchange FilterCam mark this request as a saved
            // default for this filter box.
            viewInteropSdo.SetAtGrow(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.Topic, 0, (ushort)ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoTopic.FilterSetToCookie);
            viewInteropSdo.SetAtGrow(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.Source, 0, 1);
            viewInteropSdo.SetAtGrow(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.FilterCam, 0, (ushort)FilterBox.ExchangeFilterCam);

            int index = 0;
            // Each selected exchange goes into its own row of the Exchange field, rows 0 to n-1 in
            // selection order.
            foreach (string item in FilterProperties.SelectedExchange)
            {
                viewInteropSdo.SetAtGrow(ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField.Exchange, index, item);
                index++;
            }

            //Cache selection in persistent value until next request
            DefaultSelection = new ObservableCollection<string>(FilterProperties.SelectedExchange.ToList());
            // The cache now equals the selection, so this sets IsDefaultSelected to true unless
            // nothing is selected.
            UpdateDefaultSelection(); 

            RequestData(viewInteropSdo, false);
        }

        /// <summary>
        /// Component will receive data from a request
        /// to ComponentUtil.RequestData().  This is also the signature
        /// of the method that will be called to request data from STA.
        /// </summary>
        /// <param name="sdo">Root sdo containing data that component
        /// has subscribed to</param>
        /// <returns>True to allow component content to show,
        /// False to suppress it</returns>
        [ZalnoroComponentAttribute(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, Int32? nRequestID)
        {
            // Only the exchanges data topic is handled; any other topic leaves ExchangeCollection
            // as it was, and the method still returns true.
            if ((SdoTopic)sdo.Topic == SdoTopic.MarketDataExchangesData)
            {
                ExchangeCollection.Clear();

                // The Exchange row count drives the loop, and each other field is read from the
                // same row, with "" or 0 when absent.
                for (int i = 0; i < sdo.GetRowCount(SdoField.Exchange); i++)
                {
                    // An empty country description becomes "Other", so exchanges without a country
                    // share one label.
                    ExchangeCollection.Add(
                    new ExchangeFilterModel
                    {
                        Country = SdoHelper.Query<string>(sdo, SdoField.CountryDescription, i, "") == "" ? "Other" : SdoHelper.Query<string>(sdo, SdoField.CountryDescription, i, ""),
                        Description = SdoHelper.Query<string>(sdo, SdoField.Description, i, ""),
                        Exchange = SdoHelper.Query<string>(sdo, SdoField.Exchange, i, ""),
                        Priority = SdoHelper.Query<int>(sdo, SdoField.DisplayFlag, i, 0),
                    });
                }
            }
            return true;
        }

        protected override void SelectionChanged(SDO sdo)
        {
            // The persisted list arrives nested in row 0 of FilterListSdo; when it is absent, a
            // new empty SDO is used and checked against the topic instead.
            SDO filterLister = SdoHelper.Query(sdo, SdoField.FilterListSdo, 0, new SDO());
            if ((SdoTopic)filterLister.Topic == SdoTopic.PersistentValuesForNiid)
            {
                // Every persisted value goes into DefaultSelection, but only values found in
                // ExchangeCollection are preselected, so OnData must have filled the collection
                // first.
                DefaultSelection.Clear();
                List<ExchangeFilterModel> preselItems = new List<ExchangeFilterModel>();
                for (int i = 0; i < filterLister.GetRowCount(SdoField.Exchange); i++)
                {
                    string filterValue = SdoHelper.Query<string>(filterLister, SdoField.Exchange, i, "");
                    DefaultSelection.Add(filterValue);
                    foreach (ExchangeFilterModel custItem in ExchangeCollection)
                    {
                        if (custItem.Exchange == filterValue)
                        {
                            preselItems.Add(custItem);
                            break;
                        }
                    }
                }
                PreSelectItems(preselItems);
            }
        }

        /// <summary>
        /// All codes are added to the selection and the text is built once before
        /// SelectedItemsChanged runs for each item, so each notification sees the complete
        /// selection.
        /// </summary>
        private void PreSelectItems(List<ExchangeFilterModel> listSelectItems)
        {
            foreach (var item in listSelectItems)
            {
                FilterProperties.SelectedExchange.AddWithoutDuplicates(item.Exchange);
            }
            GenerateSelectedText();
            foreach (var item in listSelectItems)
            {
                SelectedItemsChanged(item);
            }
        }

        /// <summary>
        /// Objects of any other type are ignored.
        /// </summary>
        protected override void OnSelectedItem(object selItem)
        {
            if (selItem is ExchangeFilterModel)
            {
                FilterProperties.SelectedExchange.AddWithoutDuplicates((selItem as ExchangeFilterModel).Exchange);
                UpdateDefaultSelection();
                GenerateSelectedText();
            }
        }

        protected override void OnDeselectedItem(object deselItem)
        {
            if (deselItem is ExchangeFilterModel)
            {
                FilterProperties.SelectedExchange.Remove((deselItem as ExchangeFilterModel).Exchange);
                UpdateDefaultSelection();
                GenerateSelectedText();
            }
        }

        private void GenerateSelectedText()
        {
            string tempString = "";
            // Two selections {NYSE, LSE} give "NYSE,LSE"; four give "Exchange: 4 items"; none
            // gives an empty string.
            if (FilterProperties.SelectedExchange.Count <= 3)
            {
                foreach (string item in FilterProperties.SelectedExchange)
                {
                    if (String.IsNullOrEmpty(tempString))
                    {
                        tempString = item;
                    }
                    else
                    {
                        tempString += "," + item;
                    }
                }
            }
            else
            {
                tempString += "Exchange: " + FilterProperties.SelectedExchange.Count.ToString() + " items";
            }
            SelectedText = tempString;
        }



    }
}
