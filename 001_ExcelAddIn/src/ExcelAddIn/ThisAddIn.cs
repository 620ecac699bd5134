using System;
using Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace ExcelAddIn
{
    /// <summary>
    /// The add-in's start class: Excel loads it with its application object and asks it for the
    /// ribbon; the ribbon's buttons run their macros through it.
    /// </summary>
    public class ThisAddIn
    {
        private _Application mApplication;

        public ThisAddIn(_Application application)
        {
            mApplication = application;
            Globals.ThisAddIn = this;
        }

        /// <summary>
        /// Excel asks for the ribbon once, on load, on its main thread.
        /// </summary>
        public Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new ZalnoroProRibbon(new ZalnoroWrapper());
        }

        /// <summary>
        /// Runs the workbook macro of that name through Excel.
        /// </summary>
        public object Run(string macroName)
        {
            return mApplication.Run(macroName);
        }
    }

    /// <summary>
    /// Access to the loaded add-in.
    /// </summary>
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
