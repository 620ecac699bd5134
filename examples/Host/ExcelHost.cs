/*
 * Plays Excel's part for the add-in. The constructor builds ThisAddIn on this object, parses the
 * ribbon XML that it returns and calls the add-in's onLoad callback with this object. Each button
 * query or click reads a callback name from that button's attribute. It then invokes the add-in's
 * public method of that name by reflection, with a Control that holds only the id.
 * InvalidateControl and Run report through Output, and Run also records the macro in MacrosRun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ExcelAddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace Host
{
    /// <summary>
    /// Excel's part for the add-in: loads ThisAddIn with Excel's application object, reads the ribbon
    /// XML and calls the callbacks that it names, by name, as Office does.
    /// </summary>
    public class ExcelHost : _Application, IRibbonUI
    {
        readonly IRibbonExtensibility mRibbon;
        readonly XElement mCustomUI;
        /// <summary>
        /// Only button elements in this namespace are found, so a button in any other namespace is
        /// missing from ButtonIds and from every lookup.
        /// </summary>
        static readonly XNamespace s_ns = "http://schemas.microsoft.com/office/2009/07/customui";

        /// <summary>The macros that the add-in asked Excel to run, in order.</summary>
        public readonly List<string> MacrosRun = new List<string>();
        /// <summary>
        /// Does nothing until a caller replaces it, so invalidations and macro runs are silent by
        /// default.
        /// </summary>
        public Action<string> Output = s => { };

        public ExcelHost()
        {
            mRibbon = new ThisAddIn(this).CreateRibbonExtensibilityObject();
            mCustomUI = XElement.Parse(mRibbon.GetCustomUI("Microsoft.Excel.Workbook"));
            Callback((string)mCustomUI.Attribute("onLoad"), this);
        }

        public XElement CustomUI { get { return mCustomUI; } }

        public IEnumerable<string> ButtonIds
        {
            get { return Buttons.Select(b => (string)b.Attribute("id")); }
        }

        IEnumerable<XElement> Buttons
        {
            get { return mCustomUI.Descendants(s_ns + "button"); }
        }

        /// <summary>
        /// For a button with getEnabled="GetEnabled", Enabled(id) calls the add-in's GetEnabled(new
        /// Control(id)), and the cast throws if that method returns anything but a bool.
        /// </summary>
        public bool Enabled(string id) { return (bool)Callback(ButtonCallback(id, "getEnabled"), new Control(id)); }
        public bool Visible(string id) { return (bool)Callback(ButtonCallback(id, "getVisible"), new Control(id)); }
        public string Supertip(string id) { return (string)Callback(ButtonCallback(id, "getSupertip"), new Control(id)); }
        public void Click(string id) { Callback(ButtonCallback(id, "onAction"), new Control(id)); }
        public object Image(string id)
        {
            // Unlike ButtonCallback, this has no fallback: an unknown id throws
            // InvalidOperationException from First.
            XElement button = Buttons.First(b => (string)b.Attribute("id") == id);
            return Callback((string)mCustomUI.Attribute("loadImage"), (string)button.Attribute("image"));
        }

        string ButtonCallback(string id, string attribute)
        {
            // An id the ribbon does not hold is asked of the callback that its buttons name.
            XElement button = Buttons.FirstOrDefault(b => (string)b.Attribute("id") == id) ?? Buttons.First();
            return (string)button.Attribute(attribute);
        }

        object Callback(string name, object argument)
        {
            try
            {
                // GetMethod finds only a public method of that name, and Invoke wraps anything the
                // method throws in TargetInvocationException.
                return mRibbon.GetType().GetMethod(name).Invoke(mRibbon, new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the add-in's own exception, so callers see its type and message instead
                // of the reflection wrapper.
                throw e.InnerException;
            }
        }

        class Control : IRibbonControl
        {
            public Control(string id) { Id = id; }
            public string Id { get; private set; }
        }

        public void InvalidateControl(string ControlID)
        {
            Output("invalidated " + ControlID);
        }

        public string _Default { get { return "Microsoft Excel"; } }

        public object Run(object Macro, object Arg1, object Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27, object Arg28, object Arg29, object Arg30)
        {
            MacrosRun.Add((string)Macro);
            Output("Excel runs macro " + Macro);
            return null;
        }
    }
}
