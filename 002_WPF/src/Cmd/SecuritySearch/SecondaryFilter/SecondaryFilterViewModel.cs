/*
 * Drives the secondary search filters (expiry dates, classification, call/put type, strike price,
 * coupon range, currency and listing status) over state held in the injected FilterProperties.
 * After injection it subscribes to that object's property, currency, reset, visibility and
 * selection events. It turns them into notifications for the derived "filter active" flags and the
 * one-line collapsed summaries. OnSaveFormat writes the current filters into an outgoing SDO,
 * filling an open range end with a minimum or maximum value. SelectionOKCommand sends a
 * FILTER_SEARCH request through RequestDataSdo. Section visibility is recomputed from incoming
 * SECURITY_SEARCH data, but a section whose filter is active is kept visible.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using WPF.Cmd.SecuritySearch.SecondaryFilter.ClassificationFilter;
using WPF.Cmd.SecuritySearch.SecondaryFilter.CurrencyFilter;
using WPF.Cmd.SecuritySearch.SecondaryFilterModel.SecFilterVisibility;
using SecFilterVisibility = WPF.Cmd.SecuritySearch.SecondaryFilterModel.SecFilterVisibility;
using WPF.Common;
using SecuritySearchFields = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;
using EquitySecuritySearchFields = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;

namespace WPF.Cmd.SecuritySearch.SecondaryFilter
{
    public class SecondaryFilterViewModel : ViewModelBase, IComponentRequestSdo, IInjectEvents
    {
        /// <summary>
        /// Keys for VisibilityMap, one for each filter section whose visibility depends on search
        /// data. Currency has no entry.
        /// </summary>
        private enum SecFilter
        {
            EXPIRY,
            CLASSIFICATION,
            TYPE,
            STRIKE_PRICE,
            COUPON_PRICE
        }
        #region Properties
        [Injectable]
        public SecuritySearchFilterProperties FilterProperties { get; set; }

        /// <summary>
        /// Raised through RequestData. In this class, SelectionOKCommand is the only sender.
        /// </summary>
        public event RequestDataSdoHandler RequestDataSdo;
        #endregion

        #region Properties
        public string Name { get { return "SecondaryFilter"; } }

        private ICommand _clearOptionsCommand;
        private ICommand _clearCouponCommand;
        private ICommand _clearTypeCommand;
        private ICommand _clearDateCommand;
        private ICommand _selectionOKCommand;

        /// <summary>
        /// Visibility rule for each section, built in the constructor. Each SecTypes gets a list of
        /// SDO fields and a callback for the selected security type, and its GetVisibility makes
        /// the decision.
        /// </summary>
        private Dictionary<SecFilter, SecFilterVisibility.SecTypes> VisibilityMap;
        /// <summary>
        /// Expiry summary format: two-digit day, short month name, two-digit year.
        /// </summary>
        private const string CollapseDateFormat = "dd MMM yy";

        public ICommand ClearOptionsCommand { get { return _clearOptionsCommand; } }
        public ICommand ClearCouponCommand { get { return _clearCouponCommand; } }
        public ICommand ClearTypeCommand { get { return _clearTypeCommand; } }
        public ICommand ClearDateCommand { get { return _clearDateCommand; } }
        public ICommand SelectionOKCommand { get { return _selectionOKCommand; } }

        /// <summary>
        /// Encodes the type filter as one letter: A for call and put, C for call only, P for put
        /// only, and empty for neither. OnSaveFormat sends this letter as OPT_PUT_OR_CALL.
        /// </summary>
        public string CallPutCharCode
        {
            get
            {
                if (FilterProperties.IsCallSelected && FilterProperties.IsPutSelected)
                    return "A";
                if (FilterProperties.IsCallSelected)
                    return "C";
                if (FilterProperties.IsPutSelected)
                    return "P";

                return string.Empty;
            }
            set
            {
                // Only the first character counts, and case is ignored, so "call" selects call
                // only and "put" selects put only. Null, empty or any other letter clears both
                // flags.
                switch (string.IsNullOrEmpty(value) ? string.Empty : value.Substring(0, 1).ToUpper())
                {
                    case "A":
                        FilterProperties.IsCallSelected = true;
                        FilterProperties.IsPutSelected = true;
                        break;
                    case "C":
                        FilterProperties.IsCallSelected = true;
                        FilterProperties.IsPutSelected = false;
                        break;
                    case "P":
                        FilterProperties.IsCallSelected = false;
                        FilterProperties.IsPutSelected = true;
                        break;
                    default:
                        FilterProperties.IsCallSelected = false;
                        FilterProperties.IsPutSelected = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Collapsed summary of the type section: "Call", "Put", "Call, Put" or empty.
        /// </summary>
        public string CallPutCollapseText
        {
            get
            {
                string txt = "";
                if (FilterProperties.IsCallSelected)
                {
                    txt = "Call";
                    if (FilterProperties.IsPutSelected)
                        txt += ", Put";
                }
                else if (FilterProperties.IsPutSelected)
                    txt = "Put";

                return txt;
            }
        }
        /// <summary>
        /// Strike range summary. From 10 and to 20 gives "$10 - $20". Only from 10 gives "&gt;
        /// $10". Only to 20 gives "&lt; $20". Neither gives empty.
        /// </summary>
        public string StrikePriceCollapseText
        {
            get
            {
                string txt = "";
                if (FilterProperties.IsFromStrikePriceText != "")
                {
                    if (FilterProperties.IsToStrikePriceText != "")
                        txt = "$" + FilterProperties.IsFromStrikePriceText + " - $" + FilterProperties.IsToStrikePriceText;
                    else
                        txt = "> $" + FilterProperties.IsFromStrikePriceText;
                }
                else if (FilterProperties.IsToStrikePriceText != "")
                    txt = "< $" + FilterProperties.IsToStrikePriceText;
                return txt;
            }
        }
        /// <summary>
        /// Same open and closed range pattern as the strike summary, without the dollar sign, for
        /// example "2 - 5", "&gt; 2" or "&lt; 5".
        /// </summary>
        public string CouponCollapseText
        {
            get
            {
                string txt = "";
                if (FilterProperties.IsFromCouponPriceText != "")
                {
                    if (FilterProperties.IsToCouponPriceText != "")
                        txt = FilterProperties.IsFromCouponPriceText + " - " + FilterProperties.IsToCouponPriceText;
                    else
                        txt = "> " + FilterProperties.IsFromCouponPriceText;
                }
                else if (FilterProperties.IsToCouponPriceText != "")
                    txt = "< " + FilterProperties.IsToCouponPriceText;
                return txt;
            }
        }
        /// <summary>
        /// Same range pattern for expiry, with each date formatted by CollapseDateFormat.
        /// </summary>
        public string ExpiryCollapseText
        {
            get
            {
                string txt = "";
                if (FilterProperties.FromDateSelected.HasValue)
                {
                    if (FilterProperties.ToDateSelected.HasValue)
                        txt = FilterProperties.FromDateSelected.Value.ToString(CollapseDateFormat) + " - " + FilterProperties.ToDateSelected.Value.ToString(CollapseDateFormat);
                    else
                        txt = "> " + FilterProperties.FromDateSelected.Value.ToString(CollapseDateFormat);
                }
                else if (FilterProperties.ToDateSelected.HasValue)
                    txt = "< " + FilterProperties.ToDateSelected.Value.ToString(CollapseDateFormat);
                return txt;
            }
        }

        /// <summary>
        /// Has no setter, so its change notification comes from the SelectedCurrency
        /// CollectionChanged handler added in PostInjection.
        /// </summary>
        public bool IsCurrencyFilterActive
        {
            get { return FilterProperties.SelectedCurrency.Count > 0; }
        }
        public bool IsClassificationFilterActive
        {
            get { return FilterProperties.SelectedClassification != null; }
        }

        public bool _isClassificationVisible = true;
        public bool IsClassificationVisible
        {
            get { return _isClassificationVisible; }
            set { _isClassificationVisible = value; RaisePropertyChanged("IsClassificationVisible"); }
        }

        private bool _isExpiryVisible = true;
        public bool IsExpiryVisible
        {
            get { return _isExpiryVisible; }
            set { _isExpiryVisible = value; RaisePropertyChanged("IsExpiryVisible"); }
        }

        /// <summary>
        /// Either end being set makes the expiry filter active. This flag also decides whether
        /// OnSaveFormat writes any dates.
        /// </summary>
        public bool IsExpiryFilterActive
        {
            get { return FilterProperties.FromDateSelected != null || FilterProperties.ToDateSelected != null; }
        }

        private bool _isTypeVisible = true;
        public bool IsTypeVisible
        {
            get { return _isTypeVisible; }
            set { _isTypeVisible = value; RaisePropertyChanged("IsTypeVisible"); }
        }
        public bool IsTypeFilterActive
        {
            get { return FilterProperties.IsCallSelected || FilterProperties.IsPutSelected; }
        }

        private bool _isStrikePriceVisible = true;
        public bool IsStrikePriceVisible
        {
            get { return _isStrikePriceVisible; }
            set { _isStrikePriceVisible = value; RaisePropertyChanged("IsStrikePriceVisible"); }
        }
        public bool IsStrikePriceFilterActive
        {
            get { return FilterProperties.IsFromStrikePriceText != "" || FilterProperties.IsToStrikePriceText != ""; }
        }

        private bool _isCouponVisible = true;
        public bool IsCouponVisible
        {
            get { return _isCouponVisible; }
            set { _isCouponVisible = value; RaisePropertyChanged("IsCouponVisible"); }
        }
        public bool IsCouponPriceFilterActive
        {
            get { return FilterProperties.IsFromCouponPriceText != "" || FilterProperties.IsToCouponPriceText != ""; }
        }

        public delegate void OnResetDisplayHandler();
        /// <summary>
        /// Raised by ClearDateCommand after both dates are nulled, so listeners can reset their
        /// displayed dates.
        /// </summary>
        public event OnResetDisplayHandler ResetDisplayDateEvent;

        //Equity Security Status
        private ObservableCollection<string> _securityStatus = new ObservableCollection<string>();
        /// <summary>
        /// Choices for the listing status picker. The constructor adds "Active", "Delisted" and
        /// "All". GetListed maps the chosen value to listedType.
        /// </summary>
        public ObservableCollection<string> SecurityStatus
        {
            get { return _securityStatus; }
            set
            {
                if (_securityStatus != value)
                {
                    _securityStatus = value;
                    RaisePropertyChanged("SecurityStatus");
                }
            }
        }

        /// <summary>
        /// Status applied on load and on reset by SelectDefaultSelectedStatus.
        /// </summary>
        private string defaultSelectedStatus = "Active";
        public string DefaultSelectedStatus
        {
            get { return defaultSelectedStatus; }
            set
            {
                defaultSelectedStatus = value;
            }
        }
        /// <summary>
        /// If the default is not one of the SecurityStatus entries, SelectedStatus is left
        /// unchanged.
        /// </summary>
        public void SelectDefaultSelectedStatus()
        {
            if (SecurityStatus.IndexOf(defaultSelectedStatus) > -1)
                FilterProperties.SelectedStatus = defaultSelectedStatus;
        }
        enum listedType
        {
            DELISTED,
            ACTIVE,
            ALL
        }
        /// <summary>
        /// Null, empty or "All" means no listing filter. "Active" maps to ACTIVE, and any other
        /// text, "Delisted" included, maps to DELISTED.
        /// </summary>
        private listedType GetListed()
        {
            if (!string.IsNullOrEmpty(FilterProperties.SelectedStatus) && FilterProperties.SelectedStatus != "All")
                return FilterProperties.SelectedStatus == "Active" ? listedType.ACTIVE : listedType.DELISTED;
            else
                return listedType.ALL;
        }
        #endregion

        #region Constructor
        public SecondaryFilterViewModel()
        {
            _securityStatus.Add("Active");
            _securityStatus.Add("Delisted");
            _securityStatus.Add("All");

            // Requests a filtered search by putting RESET_FILTER 1 and COMMAND_TYPE FILTER_SEARCH
            // in row 0 and sending with the flag false.
            _selectionOKCommand = new DelegateCommand(() =>
            {
                SDO request = new SDO();
                request.SetAtGrow((SdoField)SecuritySearchFields.RESET_FILTER, 0, 1);
                request.SetAtGrow((SdoField)SecuritySearchFields.COMMAND_TYPE, 0, (ushort)SecuritySearchCommand.FILTER_SEARCH);
                RequestData(request, false);
            }, null);

            // Each clear command empties one section's values in FilterProperties. The
            // PropertyChanged events that follow refresh the active flags and summaries through
            // FilterProperties_PropertyChanged.
            _clearOptionsCommand = new DelegateCommand(() =>
            {
                FilterProperties.IsFromStrikePriceText = "";
                FilterProperties.IsToStrikePriceText = "";
            }, null);
            _clearCouponCommand = new DelegateCommand(() =>
            {
                FilterProperties.IsFromCouponPriceText = "";
                FilterProperties.IsToCouponPriceText = "";
            }, null);
            _clearTypeCommand = new DelegateCommand(() =>
            {
                FilterProperties.IsCallSelected = false;
                FilterProperties.IsPutSelected = false;
            }, null);
            // Clearing dates also raises ResetDisplayDateEvent, if anyone is subscribed.
            _clearDateCommand = new DelegateCommand(() =>
            {
                FilterProperties.FromDateSelected = null;
                FilterProperties.ToDateSelected = null;
                if (ResetDisplayDateEvent != null)
                    ResetDisplayDateEvent();
            }, null);

            // The selected-type lambdas read FilterProperties only when a rule is evaluated, not
            // here, because this constructor runs before injection sets it.
            VisibilityMap = new Dictionary<SecFilter, SecFilterVisibility.SecTypes>()
            {
                { SecFilter.EXPIRY, new SecFilterVisibility.SecTypes(new List<SdoField>()
                    { (SdoField)SecuritySearchFields.SECURITY_TYPE_ID, (SdoField)SecuritySearchFields.SECURITY_CLASS_ID,
                        (SdoField)SecuritySearchFields.SECURITY_CATEGORY, (SdoField)SecuritySearchFields.EXPIRY_DATE }, () => FilterProperties.SelectedSecurityType)
                },
                { SecFilter.CLASSIFICATION, new SecFilterVisibility.SecTypes(new List<SdoField>()
                    { (SdoField)SecuritySearchFields.SECURITY_SECTOR_GROUP, (SdoField)SecuritySearchFields.SECURITY_TYPE_ID,
                        (SdoField)SecuritySearchFields.SECURITY_CLASS_ID }, () => FilterProperties.SelectedSecurityType)
                },
                { SecFilter.TYPE, new SecFilterVisibility.SecTypes(new List<SdoField>()
                    { (SdoField)SecuritySearchFields.SECURITY_TYPE_ID, (SdoField)SecuritySearchFields.SECURITY_CLASS_ID },
                        () => FilterProperties.SelectedSecurityType)
                },
                { SecFilter.STRIKE_PRICE, new SecFilterVisibility.SecTypes(new List<SdoField>()
                    { (SdoField)SecuritySearchFields.SECURITY_TYPE_ID, (SdoField)SecuritySearchFields.SECURITY_CLASS_ID },
                        () => FilterProperties.SelectedSecurityType)
                },
                { SecFilter.COUPON_PRICE, new SecFilterVisibility.SecTypes(new List<SdoField>()
                    { (SdoField)SecuritySearchFields.EXPIRY_DATE },
                        () => FilterProperties.SelectedSecurityType)
                }
            };
        }
        #endregion

        #region Components

        /// <summary>
        /// Maps each FilterProperties change to the derived properties here that depend on it, so
        /// bindings to the active flags and summaries update. Names not listed are ignored.
        /// Currency changes arrive through CollectionChanged instead.
        /// </summary>
        private void FilterProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsCallSelected":
                    RaisePropertyChanged("IsTypeFilterActive");
                    RaisePropertyChanged("CallPutCollapseText");
                    break;
                case "IsPutSelected":
                    RaisePropertyChanged("IsTypeFilterActive");
                    RaisePropertyChanged("CallPutCollapseText");
                    break;
                case "FromDateSelected":
                    RaisePropertyChanged("IsExpiryFilterActive");
                    RaisePropertyChanged("ExpiryCollapseText");
                    break;
                case "ToDateSelected":
                    RaisePropertyChanged("IsExpiryFilterActive");
                    RaisePropertyChanged("ExpiryCollapseText");
                    break;
                case "IsFromStrikePriceText":
                    RaisePropertyChanged("IsStrikePriceFilterActive");
                    RaisePropertyChanged("StrikePriceCollapseText");
                    break;
                case "IsToStrikePriceText":
                    RaisePropertyChanged("IsStrikePriceFilterActive");
                    RaisePropertyChanged("StrikePriceCollapseText");
                    break;
                case "IsFromCouponPriceText":
                    RaisePropertyChanged("IsCouponPriceFilterActive");
                    RaisePropertyChanged("CouponCollapseText");
                    break;
                case "IsToCouponPriceText":
                    RaisePropertyChanged("IsCouponPriceFilterActive");
                    RaisePropertyChanged("CouponCollapseText");
                    break;
                case "SelectedClassification":
                    RaisePropertyChanged("IsClassificationFilterActive");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// All subscriptions to FilterProperties are made here, because the constructor runs before
        /// it is set. Until this call, none of these handlers are attached.
        /// </summary>
        void IInjectEvents.PostInjection()
        {
            // The view binds through FilterProperties, which is injected after its bindings are read.
            RaisePropertyChanged("FilterProperties");
            FilterProperties.PropertyChanged += FilterProperties_PropertyChanged;
            // Adding or removing a currency changes only the collection, not a property, so
            // IsCurrencyFilterActive has to be raised from here.
            FilterProperties.SelectedCurrency.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged("IsCurrencyFilterActive");
            };
            FilterProperties.ResetEvent += OnReset;
            FilterProperties.RefreshVisibilityEvent += RefreshVisibility;
            FilterProperties.SelectionEvent += SelectionChanged;
        }
        /// <summary>
        /// Handler for FilterProperties.RefreshVisibilityEvent. It runs the visibility rules with a
        /// null SDO.
        /// </summary>
        private void RefreshVisibility()
        {
            RefreshFilterVisibility(null);
        }

        /// <summary>
        /// Only SECURITY_SEARCH data matters here, and it re-evaluates which filter sections to
        /// show. Returns true for every topic.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            switch ((TopicType)sdo.Topic)
            {
                case TopicType.SECURITY_SEARCH:
                    RefreshFilterVisibility(sdo);
                    break;
            }
            return true;
        }
        /// <summary>
        /// Writes the current filters into the SDO in this order: one EXCHANGE_FILTER row per
        /// selected currency, the classification's GICSLow and GICSHigh, LISTED unless status is
        /// All, expiry dates, the call/put letter, then strike and coupon ranges. Each range is
        /// written only when that filter is active.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnSaveFormat)]
        public bool OnSaveFormat(SDO sdo)
        {
            // Currencies go to rows 0 to n-1 in selection order. With none selected, no
            // EXCHANGE_FILTER is written.
            int nSdoCounter = 0;
            foreach (string curSelCurrency in FilterProperties.SelectedCurrency)
            {
                sdo.SetAtGrow((SdoField)SecuritySearchFields.EXCHANGE_FILTER, nSdoCounter, curSelCurrency);
                ++nSdoCounter;
            }

            if (FilterProperties.SelectedClassification != null)
            {
                sdo.SetAtGrow((SdoField)SecuritySearchFields.GICS_FILTER_LOW, 0, FilterProperties.SelectedClassification.GICSLow);
                sdo.SetAtGrow((SdoField)SecuritySearchFields.GICS_FILTER_HIGH, 0, FilterProperties.SelectedClassification.GICSHigh);
            }

            // ALL writes nothing, so an absent LISTED field means no listing filter. Otherwise the
            // enum value itself is stored.
            listedType list = GetListed();
            if (list != listedType.ALL)
                sdo.SetAtGrow((SdoField)SecuritySearchFields.LISTED, 0, list);

            // With only a start date, the end is written as DateTimeHelper.MaxValue(). With only
            // an end date, the start is DateTimeHelper.MinValue().
            if (IsExpiryFilterActive)
            {
                SetSDOToDateType(sdo, (SdoField)EquitySecuritySearchFields.j_eqDT_IN_F_DATE, FilterProperties.FromDateSelected, true);
                SetSDOToDateType(sdo, (SdoField)EquitySecuritySearchFields.j_eqDT_IN_T_DATE, FilterProperties.ToDateSelected, false);
            }

            // Written only when call, put or both are selected, because an empty code is skipped.
            SetSDOToTextType(sdo, (SdoField)SecuritySearchFields.OPT_PUT_OR_CALL, CallPutCharCode);
            if (IsStrikePriceFilterActive)
            {
                SetSDOToValuesType(sdo, (SdoField)EquitySecuritySearchFields.j_eqAMT_IN_F_STRIKE_PRICE, FilterProperties.IsFromStrikePriceText, true);
                SetSDOToValuesType(sdo, (SdoField)EquitySecuritySearchFields.j_eqAMT_IN_T_STRIKE_PRICE, FilterProperties.IsToStrikePriceText, false);
            }
            // Coupon bounds follow the same rule as strike bounds, and empty ends are filled by
            // SetSDOToValuesType.
            if (IsCouponPriceFilterActive)
            {
                SetSDOToValuesType(sdo, (SdoField)EquitySecuritySearchFields.j_eqAMT_IN_F_COUPON_RATE, FilterProperties.IsFromCouponPriceText, true);
                SetSDOToValuesType(sdo, (SdoField)EquitySecuritySearchFields.j_eqAMT_IN_T_COUPON_RATE, FilterProperties.IsToCouponPriceText, false);
            }

            return true;
        }

        /// <summary>
        /// On load, only the default status is applied. No filter value is read back from the saved
        /// SDO.
        /// </summary>
        [ZalnoroComponent(ZalnoroComponentMethod.OnLoadFormat)]
        public bool OnLoadFormat(SDO sdo)
        {
            SelectDefaultSelectedStatus();
            return true;
        }


        /// <summary>
        /// Every section is first made visible. A section is then shown or hidden by its
        /// VisibilityMap rule only if its filter is inactive, so a section holding a value never
        /// disappears. Each setter raises its own change notification.
        /// </summary>
        private void RefreshFilterVisibility(SDO sdo)
        {
            IsExpiryVisible = true;
            IsClassificationVisible = true;
            IsTypeVisible = true;
            IsStrikePriceVisible = true;
            IsCouponVisible = true;
            if (!IsExpiryFilterActive)
                IsExpiryVisible = VisibilityMap[SecFilter.EXPIRY].GetVisibility(sdo);
            if (!IsClassificationFilterActive)
                IsClassificationVisible = VisibilityMap[SecFilter.CLASSIFICATION].GetVisibility(sdo);
            if (!IsTypeFilterActive)
                IsTypeVisible = VisibilityMap[SecFilter.TYPE].GetVisibility(sdo);
            if (!IsStrikePriceFilterActive)
                IsStrikePriceVisible = VisibilityMap[SecFilter.STRIKE_PRICE].GetVisibility(sdo);
            if (!IsCouponPriceFilterActive)
                IsCouponVisible = VisibilityMap[SecFilter.COUPON_PRICE].GetVisibility(sdo);
        }

        /// <summary>
        /// Clears strike, coupon, call/put and expiry values and restores the default status.
        /// Currency and classification selections are not touched. It is wired to
        /// FilterProperties.ResetEvent.
        /// </summary>
        public void OnReset()
        {
            FilterProperties.IsFromStrikePriceText = "";
            FilterProperties.IsToStrikePriceText = "";
            FilterProperties.IsFromCouponPriceText = "";
            FilterProperties.IsToCouponPriceText = "";
            FilterProperties.IsCallSelected = false;
            FilterProperties.IsPutSelected = false;
            FilterProperties.FromDateSelected = null;
            FilterProperties.ToDateSelected = null;
            SelectDefaultSelectedStatus();
        }

        /// <summary>
        /// Handler for FilterProperties.SelectionEvent. Any topic other than SECURITY_SELECTION is
        /// ignored.
        /// </summary>
        protected void SelectionChanged(SDO sdo)
        {
            if ((TopicType)sdo.Topic == TopicType.SECURITY_SELECTION)
            {
                SetOptionsSelectionStatus(sdo);
            }
        }

        /// <summary>
        /// Copies each value found in row 0 into the filter: the date range, the call/put letter
        /// via CallPutCharCode, and the strike texts. Absent fields leave the current value
        /// untouched. Coupon fields are not read here.
        /// </summary>
        private void SetOptionsSelectionStatus(SDO sdo)
        {
            string strTemp;
            DateTime date;
            if (sdo.GetAt<DateTime>((SdoField)EquitySecuritySearchFields.j_eqDT_IN_F_DATE, 0, out date))
                FilterProperties.FromDateSelected = date;
            if (sdo.GetAt<DateTime>((SdoField)EquitySecuritySearchFields.j_eqDT_IN_T_DATE, 0, out date))
                FilterProperties.ToDateSelected = date;
            if (sdo.GetAt<string>((SdoField)SecuritySearchFields.OPT_PUT_OR_CALL, 0, out strTemp))
            {
                CallPutCharCode = strTemp;
            }
            if (sdo.GetAt<string>((SdoField)EquitySecuritySearchFields.j_eqAMT_IN_F_STRIKE_PRICE, 0, out strTemp))
                FilterProperties.IsFromStrikePriceText = strTemp;
            if (sdo.GetAt<string>((SdoField)EquitySecuritySearchFields.j_eqAMT_IN_T_STRIKE_PRICE, 0, out strTemp))
                FilterProperties.IsToStrikePriceText = strTemp;
        }
        #endregion
        #region Helpers

        private void SetSDOToValuesType(SDO sdo, SdoField sdoField, string strText, bool from)
        {
            if (!string.IsNullOrEmpty(strText))
                sdo.SetAtGrow(sdoField, 0, Convert.ToDouble(strText));
            else
                sdo.SetAtGrow(sdoField, 0, from ? double.MinValue : double.MaxValue);
        }
        /// <summary>
        /// A null date becomes DateTimeHelper.MinValue() for a start bound and
        /// DateTimeHelper.MaxValue() for an end bound.
        /// </summary>
        private void SetSDOToDateType(SDO sdo, SdoField sdoField, DateTime? date, bool from)
        {
            if (date != null)
                sdo.SetAtGrow(sdoField, 0, date.Value);
            else
                sdo.SetAtGrow(sdoField, 0, from ? DateTimeHelper.MinValue() : DateTimeHelper.MaxValue());
        }
        /// <summary>
        /// Empty or null text writes nothing, so the field stays absent from the SDO.
        /// </summary>
        private void SetSDOToTextType(SDO sdo, SdoField sdoField, string strText)
        {
            if (!string.IsNullOrEmpty(strText))
                sdo.SetAtGrow(sdoField, 0, strText);
        }

        /// <summary>
        /// Forwards the request and flag unchanged to the RequestDataSdo subscribers. With no
        /// subscriber, the request is dropped.
        /// </summary>
        private void RequestData(SDO request, bool v)
        {
            if (RequestDataSdo != null)
                RequestDataSdo(request, v);
        }
        #endregion
    }
}
