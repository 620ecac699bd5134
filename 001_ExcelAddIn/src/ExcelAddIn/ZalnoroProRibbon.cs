/*
 * Drives the add-in's custom ribbon. Office loads the ribbon XML from an embedded resource, then
 * calls back for each button's tooltip, image, enabled and visible state, and click action. State
 * lives in the buttons dictionary, keyed by control id. The state setters change an entry and
 * invalidate its control so Office queries the callbacks again. Ribbon_Load registers requests
 * with the wrapper whose results, posted to the main thread, switch the estimates button and the
 * region-based buttons, and a log-off restores every button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Office = Microsoft.Office.Core;
using stdole;
using ExcelAddIn.Properties;


namespace ExcelAddIn
{
    [ComVisible(true)]
    public class ZalnoroProRibbon : Office.IRibbonExtensibility
    {
        #region Private

        /// <summary>
        /// Appended to a disabled button's supertip; the leading blank line separates it from the
        /// button's own text.
        /// </summary>
        private const string notAvailableTooltip = "\n\nSpeak to your Zalnoro Account Executive about enabling this feature";
        private const string controlNotFound = "Control ID '{0}' not found";
        private Office.IRibbonUI ribbon;
        private ZalnoroWrapper zalnoroWrapper;

        /// <summary>
        /// Adds a button with an empty supertip; Dictionary.Add throws ArgumentException if the id
        /// is already present, so each id may be added once.
        /// </summary>
        private void AddButton(string id, string macroName)
        {
            var btn = new ZalnoroRibbonButton(id) { MacroName = macroName };
            buttons.Add(id, btn);
        }

        private void AddButtons()
        {
            // The only button given a supertip of its own; the consensus-estimates request
            // registered in Ribbon_Load enables or disables it.
            var btn = new ZalnoroRibbonButton("btn_estimatesData")
            {
                SuperTip = "Estimates measures and performance data for given security(ies).",
                MacroName = "EstimatesDataRequest"
            };
            buttons.Add(btn.Id, btn);

            // Two ids that run the same macro, each needing its own entry so its callbacks can
            // resolve it.
            AddButton("btn_priceQuotesRtd__btn", "RtdQuoteRequest");
            AddButton("btn_priceQuotesRtd_menu_btn", "RtdQuoteRequest");

            AddButton("btn_PriceQuotesDde", "DdeQuotes");
            AddButton("btn_convertPriceQuotes", "ConvertDDELinks");
            AddButton("btn_securityInfo", "SecurityRequest");
            AddButton("btn_companyFinancials", "CompanyFinancialsRequest");
            AddButton("btn_dividends", "DividendsRequest");
            AddButton("btn_adjustments", "AdjustmentsRequest");

            AddButton("btn_stockShareAnalysis", "StockShareAnalysisRequest");
            AddButton("btn_brokerActivityAnalysis", "BrokerActivityAnalysisRequest");
            AddButton("btn_brokerStockDetail", "BrokerStockDetailRequest");
            AddButton("btn_marketShare", "MktShareRequest");
            AddButton("btn_watchlist", "WatchlistRequest");
            AddButton("btn_securityList", "SecListRequest");
            AddButton("btn_gicsCodes", "GICSRequest");
            AddButton("btn_gicsDescription", "GICSDescriptionsRequest");
            AddButton("btn_userDefinedCodes", "UserlistRequest");

            AddButton("btn_reExecuteRequests__btn", "ReExecuteRequestsNoPrompt");
            AddButton("btn_reExecuteRequests_menu_btn", "ReExecuteRequestsNoPrompt");
            AddButton("btn_reExecuteRequestsPrompt", "ReExecuteRequests");

            AddButton("btn_depth", "DepthRequest");
            AddButton("btn_trades", "TradesRequest");
            AddButton("btn_timeSeries", "TimeSeriesRequest");
            AddButton("btn_index", "HistoricalIndexPerformance");
            AddButton("btn_options", "OptionsRequest");
            AddButton("btn_marketCapHist", "HistoricalMarketCapitalisation");

            AddButton("btn_preferences", "ZalnoroAddinPreferences");
            AddButton("btn_zalnoroAddInHelp", "AddinHelp");
            AddButton("btn_aboutZALNOROAddIn", "About");
        }

        private const string GetUserSettingRequest = "UserSettingGet";

        /// <summary>
        /// Keyed by ribbon control id; ids in the ribbon XML must match these keys or every
        /// callback for that control throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, ZalnoroRibbonButton> buttons = new Dictionary<string, ZalnoroRibbonButton>();

        #endregion

        /// <summary>
        /// The buttons dictionary is filled at construction, so lookups by id succeed as soon as
        /// any callback arrives.
        /// </summary>
        public ZalnoroProRibbon(ZalnoroWrapper zalnoroWrapper)
        {
            this.zalnoroWrapper = zalnoroWrapper;
            AddButtons();
        }

        #region IRibbonExtensibility Members

        public string GetCustomUI(string ribbonID)
        {
            // Matched case-insensitively against the assembly's manifest resource names; null is
            // returned when none matches.
            return GetResourceText("ExcelAddIn.ZalnoroProRibbon");
        }

        #endregion

        #region Ribbon Callbacks

        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            // Stored first because every state setter calls ribbon.InvalidateControl; a setter
            // running before this would fail on a null ribbon.
            ribbon = ribbonUI;

            // A log-off resets every button to enabled and visible, undoing both the estimates
            // check and the region filter.
            zalnoroWrapper.LoggedOff += delegate
                {
                    // Enable and show all buttons
                    foreach(var item in buttons.Values)
                    {
                        SetControlEnabledState(item.Id, true);
                        SetControlVisibleState(item.Id, true);
                    }
                };

            // Register a callback request to execute when the RefreshAndCheckAvailableCommands() function is called.
            // This request checks if the data vendor is Consensus and activates/deactivates the 
            // appropriate ribbon button.
            zalnoroWrapper.AddRequestHandler("SecurityConsensusEstimatesForecastPeriodTypeGet", () =>
            {
                SetControlEnabledState("btn_estimatesData", true);
            }, () =>
            {
                SetControlEnabledState("btn_estimatesData", false);
            });

            // Asks for the GlobalRegion user setting; the first returned row's SettingValue
            // chooses which region-based buttons appear.
            var request = new RequestObject
            {
                RequestName = GetUserSettingRequest
            };

            request.Success = () =>
            {
                string region = "";

                // An empty result, or a SettingValue that is not a string, is handled the same as
                // an empty setting.
                if(request.Request.Output.DataRows.GetCount() > 0)
                {
                    region = request.Request.Output.DataRows.Get("SettingValue", 0) as string;

                    if(region == null)
                    {
                        region = "";
                    }
                }

                // No data in User Settings file, disable all region based buttons
                if(region == "")
                {
                    ShowHideRegionBasedButtons(false);
                    return;
                }

                // Worked cases: "AU" shows all four region buttons; "CA" shows the three broker
                // and stock-share buttons and hides market share; any other value, such as "US",
                // hides all four.
                bool au      = (region == "AU");
                bool ca      = (region == "CA");

                SetControlVisibleState("btn_marketShare", au);
                SetControlVisibleState("btn_stockShareAnalysis", au || ca);
                SetControlVisibleState("btn_brokerActivityAnalysis", au || ca);
                SetControlVisibleState("btn_brokerStockDetail", au || ca);
            };

            request.Error = () =>
            {
                // Hide all region based buttons if error occurs
                ShowHideRegionBasedButtons(false);
            };

            request.Parameters.Add(new Parameter { setting = "SettingName", value = @"CommonSettings\GlobalRegion" });
            // Only registered, not sent; the executor sends it on the next
            // RefreshAndCheckAvailableCommands pass made while the user is logged in.
            zalnoroWrapper.AddRequestHandler(request);

            // When the application is not yet running, the wrapper's polling timer triggers the
            // refresh once it appears.
            if(zalnoroWrapper.Running == true)
            {
                zalnoroWrapper.RefreshAndCheckAvailableCommands();
            }
        }

        /// <summary>
        /// Changes only the cached state; Office reads it back through ButtonEnabled after the
        /// invalidation.
        /// </summary>
        private void SetControlEnabledState(string control_id, bool enabled)
        {
            if(buttons.ContainsKey(control_id))
            {
                var btn = buttons[control_id];

                btn.Enabled = enabled;

                ribbon.InvalidateControl(control_id);
            }
            else
            {
                throw new KeyNotFoundException(string.Format(controlNotFound, control_id));
            }
        }

        /// <summary>
        /// Same pattern as SetControlEnabledState, read back through ButtonVisible.
        /// </summary>
        private void SetControlVisibleState(string control_id, bool visible)
        {
            if(buttons.ContainsKey(control_id))
            {
                var btn = buttons[control_id];

                btn.Visible = visible;

                ribbon.InvalidateControl(control_id);
            }
            else
            {
                throw new KeyNotFoundException(string.Format(controlNotFound, control_id));
            }
        }

        /// <summary>
        /// Applies one visibility to all four buttons the region setting controls; used when the
        /// region is empty or the request fails.
        /// </summary>
        private void ShowHideRegionBasedButtons(bool visible)
        {
            SetControlVisibleState("btn_marketShare", visible);
            SetControlVisibleState("btn_stockShareAnalysis", visible);
            SetControlVisibleState("btn_brokerActivityAnalysis", visible);
            SetControlVisibleState("btn_brokerStockDetail", visible);
        }

        /// <summary>
        /// Derives from AxHost only to reach its protected static GetIPictureDispFromPicture; the
        /// private constructor keeps it from being created.
        /// </summary>
        private class ImageHelper : AxHost
        {
            private ImageHelper() : base(String.Empty)
            {
            }

            public static IPictureDisp GetIPictureDispFromImage(Image image)
            {
                return AxHost.GetIPictureDispFromPicture(image) as IPictureDisp;
            }
        }

        /// <summary>
        /// Ribbon image callback: image_id names an entry in the project resources, which is
        /// converted to the COM picture type Office expects.
        /// </summary>
        public IPictureDisp LoadImages(string image_id)
        {
            Image img = (Image)(Resources.ResourceManager.GetObject(image_id) as Image);
            return (ImageHelper.GetIPictureDispFromImage(img));
        }

        public string ButtonSupertip(Office.IRibbonControl control)
        {
            if(buttons.ContainsKey(control.Id))
            {
                var btn = buttons[control.Id];
                // For example, a disabled btn_estimatesData shows its own text followed by the
                // note, while a disabled button added through AddButton shows only the note.
                return btn.SuperTip + (btn.Enabled ? "" : notAvailableTooltip);
            }
            else throw new KeyNotFoundException(string.Format(controlNotFound, control.Id));
        }

        public bool ButtonEnabled(Office.IRibbonControl control)
        {
            if(buttons.ContainsKey(control.Id))
            {
                return buttons[control.Id].Enabled;
            }
            else throw new KeyNotFoundException(string.Format(controlNotFound, control.Id));
        }

        public bool ButtonVisible(Office.IRibbonControl control)
        {
            if(buttons.ContainsKey(control.Id))
            {
                return buttons[control.Id].Visible;
            }
            else throw new KeyNotFoundException(string.Format(controlNotFound, control.Id));
        }

        /// <summary>
        /// All button requests are handed by this single function
        /// </summary>
        public void ButtonAction(Office.IRibbonControl control)
        {
            if(buttons.ContainsKey(control.Id))
            {
                // Refreshes the login state and resends every registered request on each click,
                // before the button's MacroName is passed to Run.
                zalnoroWrapper.RefreshAndCheckAvailableCommands();

                Globals.ThisAddIn.Run(buttons[control.Id].MacroName);
            }
            else throw new KeyNotFoundException(string.Format(controlNotFound, control.Id));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Linear scan over the manifest resource names; the first case-insensitive match is read
        /// in full as text.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
