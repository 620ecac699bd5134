/*
 * Hosts a WPF view inside the base WPFComponent and passes its host callbacks on to view models.
 * On Loaded it walks the visual tree, collects the DataContext of each FrameworkElement, and adds
 * methods marked with ZalnoroComponentAttribute to one multicast delegate per callback kind. It
 * also hooks the view models' data-request and command-message events to its RequestDataSDO and
 * CmdMessage handlers. Each overridden callback then invokes every bound method and ORs their bool
 * results. Values given to Inject are pushed into data contexts on Loaded, and Unloaded disposes
 * every disposable data context found in the tree.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF.Common
{
	/// <summary>
	/// Host component that finds view models by their DataContext and forwards host callbacks to
	/// methods marked with ZalnoroComponentAttribute.
	/// </summary>
	public class ZalnoroComponent : ZALNORO.Client.Core.Cmd.Managed.WPFComponent
	{
		/// <summary>
		/// These private delegate types fix the exact signatures that marked view model methods
		/// must have for each callback kind.
		/// </summary>
		private delegate bool DelegateOnData (SDO sdo, int? nRequestID);
		private DelegateOnData OnDataDelegate;

		/// <summary>
		/// Records, for each data context, the callback kinds already bound, so that a data context
		/// reached again during the walk is not bound twice.
		/// </summary>
		private Dictionary<object, Dictionary<ZalnoroComponentMethod, bool>> mapDataContextToComponentMethod;
		/// <summary>
		/// Data contexts whose request or message events are hooked. Loaded uses these keys to
		/// unhook them before rebuilding.
		/// </summary>
		private Dictionary<object, bool> mapDataContextToRequestData;

		private delegate bool DelegateNoParam ();
		private DelegateNoParam OnRequestDelegate;
		private DelegateNoParam OnClearDelegate;

		private delegate bool DelegateFunc<T> (T param);
		private DelegateFunc<SDO> OnSaveControlArgsDelegate;
		private DelegateFunc<SDO> OnSaveFormatDelegate;
		private DelegateFunc<SDO> OnLoadFormatDelegate;
		private DelegateFunc<SDO> OnLoadArgsDelegate;
		private DelegateFunc<bool> OnCloseDelegate;

		private delegate bool DelegateOnWindowsMsg (int Msg, int wParam, int lParam);
		private DelegateOnWindowsMsg OnWindowsMsgDelegate;

		public override bool OnData (SDO sdo, int? nRequestID)
		{
			bool bRet = false;
			if (OnDataDelegate != null) {
				try {
					// Each bound method is invoked separately rather than through a single
					// multicast call, so every result counts. For example, results false, true,
					// false OR to true.
					foreach (DelegateOnData del in OnDataDelegate.GetInvocationList ())
						bRet |= del (sdo, nRequestID);
				} catch (Exception ex) {
					// An exception from a handler breaks into the debugger and is rethrown to the
					// host, so the handlers after it in the list do not run.
					Debugger.Break ();
					throw ex;
				}
			}
			return bRet;
		}
		/// <summary>
		/// Same invocation pattern as OnData, used for the parameterless request and clear
		/// callbacks.
		/// </summary>
		private bool OnDelegateNoParam (DelegateNoParam target)
		{
			bool bRet = false;
			if (target != null) {
				try {
					foreach (DelegateNoParam del in target.GetInvocationList ())
						bRet |= del ();
				} catch (Exception ex) {
					Debugger.Break ();
					throw ex;
				}
			}
			return bRet;
		}
		public override bool OnRequest ()
		{
			return OnDelegateNoParam (OnRequestDelegate);
		}
		public override bool OnClear ()
		{
			return OnDelegateNoParam (OnClearDelegate);
		}
		/// <summary>
		/// Generic form for callbacks that take one argument: an SDO for the save and load
		/// callbacks, a bool for close.
		/// </summary>
		private bool OnDelegateFunc<T> (DelegateFunc<T> target, T param)
		{
			bool bRet = false;
			if (target != null) {
				try {
					foreach (DelegateFunc<T> del in target.GetInvocationList ())
						bRet |= del (param);
				} catch (Exception ex) {
					Debugger.Break ();
					throw ex;
				}
			}
			return bRet;
		}
		public override bool OnSaveControlArgs (SDO sdo)
		{
			return OnDelegateFunc<SDO> (OnSaveControlArgsDelegate, sdo);
		}
		public override bool OnSaveFormat (SDO sdo)
		{
			return OnDelegateFunc<SDO> (OnSaveFormatDelegate, sdo);
		}
		public override bool OnLoadFormat (SDO sdo)
		{
			return OnDelegateFunc<SDO> (OnLoadFormatDelegate, sdo);
		}
		public override bool OnLoadArgs (SDO sdo)
		{
			return OnDelegateFunc<SDO> (OnLoadArgsDelegate, sdo);
		}
		public override bool OnClose (bool bForced)
		{
			return OnDelegateFunc<bool> (OnCloseDelegate, bForced);
		}
		public override bool OnWindowsMsg (int Msg, int wParam, int lParam)
		{
			bool bRet = false;
			if (OnWindowsMsgDelegate != null) {
				try {
					foreach (DelegateOnWindowsMsg del in OnWindowsMsgDelegate.GetInvocationList ())
						bRet |= del (Msg, wParam, lParam);
				} catch (Exception ex) {
					Debugger.Break ();
					throw ex;
				}
			}
			return bRet;
		}

		/// <summary>
		/// Used by every Inject call to set values on the data contexts found in the tree.
		/// </summary>
		private InjectHelper injectHelper = new InjectHelper ();

		public ZalnoroComponent ()
		{
			Loaded += ZalnoroComponent_Loaded;
			mapDataContextToComponentMethod = new Dictionary<object, Dictionary<ZalnoroComponentMethod, bool>> ();
			mapDataContextToRequestData = new Dictionary<object, bool> ();
			// Unloaded only disposes the data contexts. The maps and delegate chains stay as they
			// are until the next Loaded clears them.
			Unloaded += (s, e) => { Dispose (true); };
		}

		/// <summary>
		/// The maps and delegate chains are cleared, and earlier event hooks removed, so a reload
		/// re-registers data contexts once.
		/// </summary>
		private void ZalnoroComponent_Loaded (object sender, RoutedEventArgs e)
		{
			foreach (object dc in mapDataContextToRequestData.Keys) {
				if (dc is IComponentRequestSdo)
					(dc as IComponentRequestSdo).RequestDataSdo -= RequestDataSDO;
				if (dc is ICmdMessage)
					(dc as ICmdMessage).CmdMessage -= CmdMessage;
			}
			OnDataDelegate = null;
			OnRequestDelegate = null;
			OnClearDelegate = null;
			OnSaveControlArgsDelegate = null;
			OnSaveFormatDelegate = null;
			OnLoadFormatDelegate = null;
			OnLoadArgsDelegate = null;
			OnCloseDelegate = null;
			OnWindowsMsgDelegate = null;
			mapDataContextToComponentMethod.Clear ();
			mapDataContextToRequestData.Clear ();
			// When Content is null or is not a DependencyObject, for example a plain string,
			// nothing is registered.
			if(Content is DependencyObject)
				WalkVisualTree (Content as DependencyObject, RegisterZalnoroComponent);
		}

		private void WalkVisualTree (DependencyObject ob, Action<object> action)
		{
			// Children are visited before the element itself. Descendants' data contexts therefore
			// register first, and their methods come earlier in each delegate chain.
			int childrenCount = VisualTreeHelper.GetChildrenCount (ob);
			for (int i = 0; i < childrenCount; i++)
				WalkVisualTree (VisualTreeHelper.GetChild (ob, i), action);
			// For subclasses of ContentControl, the Content object is also walked when it is a
			// DependencyObject, in addition to the visual children.
			if (ob.GetType ().IsSubclassOf (typeof(ContentControl))) {
				object content = ((ContentControl)ob).Content;
				if (content != null && content.GetType ().IsSubclassOf (typeof(DependencyObject)))
					WalkVisualTree ((DependencyObject)content, action);
			}
			// A data context shared by many elements is reported once per element. Registration
			// removes the repeats through its maps, but the Inject and Dispose walks reach the
			// object once per element.
			if (ob.GetType ().IsSubclassOf (typeof(FrameworkElement))) {
				object dataContext = ((FrameworkElement)ob).DataContext;
				if (dataContext != null)
					action (dataContext);
			}
		}

		private void RegisterZalnoroComponent (object dataContext)
		{
			// GetMethods returns public methods only, inherited ones included. The exact type
			// comparison means subclasses of the attribute are not matched.
			foreach (MethodInfo method in dataContext.GetType().GetMethods()) {
				foreach (object attr in method.GetCustomAttributes(false)) {
					if(attr.GetType () == typeof(ZalnoroComponentAttribute)) {
						ZalnoroComponentAttribute zalnoroComponentAttr = attr as ZalnoroComponentAttribute;
						if (!mapDataContextToComponentMethod.ContainsKey (dataContext))
							mapDataContextToComponentMethod.Add (dataContext, new Dictionary<ZalnoroComponentMethod, bool> ());
						// The first method found for a kind wins. For example, if one view model
						// has two methods marked OnData, only one of them is bound.
						if (!mapDataContextToComponentMethod [dataContext].ContainsKey (zalnoroComponentAttr.Implements)) {
							mapDataContextToComponentMethod [dataContext] [zalnoroComponentAttr.Implements] = true;
							AssignDelegate (dataContext, method, zalnoroComponentAttr.Implements);
						}
					}
				}
			}
			// A data context is hooked at most once. It is recorded only if it implements at least
			// one of the two interfaces, so other objects are checked again on each visit but
			// never hooked.
			if (!mapDataContextToRequestData.ContainsKey (dataContext)) {
				if (typeof(IComponentRequestSdo).IsAssignableFrom (dataContext.GetType ())) {
					(dataContext as IComponentRequestSdo).RequestDataSdo += RequestDataSDO;
					mapDataContextToRequestData [dataContext] = true;
				}
				if (typeof(ICmdMessage).IsAssignableFrom (dataContext.GetType ())) {
					(dataContext as ICmdMessage).CmdMessage += CmdMessage;
					mapDataContextToRequestData [dataContext] = true;
				}
			}
		}

		/// <summary>
		/// Creates a delegate closed over the data context. The method must match the delegate for
		/// its kind exactly (OnData needs bool (SDO, int?)), or CreateDelegate throws.
		/// </summary>
		private void AssignDelegate (object dataContext, MethodInfo method, ZalnoroComponentMethod type)
		{
			try {
				switch (type) {
				case ZalnoroComponentMethod.OnData:
					OnDataDelegate += method.CreateDelegate (typeof(DelegateOnData), dataContext) as DelegateOnData;
					break;
				case ZalnoroComponentMethod.OnClear:
					OnClearDelegate += method.CreateDelegate (typeof(DelegateNoParam), dataContext) as DelegateNoParam;
					break;
				case ZalnoroComponentMethod.OnRequest:
					OnRequestDelegate += method.CreateDelegate (typeof(DelegateNoParam), dataContext) as DelegateNoParam;
					break;
				case ZalnoroComponentMethod.OnLoadArgs:
					OnLoadArgsDelegate += method.CreateDelegate (typeof(DelegateFunc<SDO>), dataContext) as DelegateFunc<SDO>;
					break;
				case ZalnoroComponentMethod.OnLoadFormat:
					OnLoadFormatDelegate += method.CreateDelegate (typeof(DelegateFunc<SDO>), dataContext) as DelegateFunc<SDO>;
					break;
				case ZalnoroComponentMethod.OnSaveControlArgs:
					OnSaveControlArgsDelegate += method.CreateDelegate (typeof(DelegateFunc<SDO>), dataContext) as DelegateFunc<SDO>;
					break;
				case ZalnoroComponentMethod.OnSaveFormat:
					OnSaveFormatDelegate += method.CreateDelegate (typeof(DelegateFunc<SDO>), dataContext) as DelegateFunc<SDO>;
					break;
				case ZalnoroComponentMethod.OnClose:
					OnCloseDelegate += method.CreateDelegate (typeof(DelegateFunc<bool>), dataContext) as DelegateFunc<bool>;
					break;
				case ZalnoroComponentMethod.OnWindowsMsg:
					OnWindowsMsgDelegate += method.CreateDelegate (typeof(DelegateOnWindowsMsg), dataContext) as DelegateOnWindowsMsg;
					break;
				}
			} catch (Exception ex) {
				// A mismatch shows a message box naming the object, the method and the kind, and
				// the load continues. The kind stays marked in the map, so no other method of that
				// object fills it.
				MessageBox.Show ("Object: " + dataContext.ToString () + "\nMethod: " + method.ToString () + "\nTarget Type: " + type.ToString () + "\nException:\n" + ex.ToString ());
			}
		}
		/// <summary>
		/// Each call adds another Loaded handler, so the instance is injected again on every load,
		/// once for each element whose data context the walk reaches.
		/// </summary>
		protected void Inject<T>(T instance)
		{
			Loaded += (o, e) => {
				if(Content != null)
					WalkVisualTree(Content as DependencyObject, delegate(object dataContext)
					{
						injectHelper.InjectProperty(dataContext, instance);
					});
			};
		}
		/// <summary>
		/// A disposable data context is disposed once for each element that carries it.
		/// ViewModelBase's flag turns the repeat calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (Content is DependencyObject)
				WalkVisualTree (Content as DependencyObject, delegate (object dataContext)
					{
						if (dataContext is IDisposable)
							(dataContext as IDisposable).Dispose ();
					});
		}
	}
}
