/*
 * Tracks whether the external application is running and the user is logged in, and resends the
 * registered requests when that changes. When the application is absent at construction, a 500 ms
 * timer polls the Running check until it appears, then stops and refreshes. Events from the
 * application are posted to the dispatcher captured at construction. On close, LoggedOff is raised
 * and polling restarts.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using DfsZalnoro;
using ZalteRen;


namespace ExcelAddIn
{
    public partial class ZalnoroWrapper
    {
        /// <summary>
        /// True when a running "Zalnoro.Application" instance is registered with COM; any failure to
        /// find it counts as not running.
        /// </summary>
        internal bool Running
        {
            get
            {
                try
                {
                    Marshal.GetActiveObject("Zalnoro.Application");
                    return true;
                }
                catch(Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Wraps a method name and its two callbacks in a RequestObject with no parameters.
        /// </summary>
        internal void AddRequestHandler(string methodName, Action success, Action error)
        {
            AddRequestHandler(new RequestObject { RequestName = methodName, Success = success, Error = error });
        }
        internal void AddRequestHandler(RequestObject request)
        {
            mReqExecutor.RegisterRequest(request);
        }
        private RequestExecutor mReqExecutor = new RequestExecutor();

        internal ZalnoroWrapper()
        {
            mMainThreadDispatcher = Dispatcher.CurrentDispatcher;
            // A Windows Forms timer, so Tick runs on the thread that owns the message loop; the
            // interval works out to 500 ms.
            mCheckIfZalnoroIsOpen = new Timer()
            {
                Interval = TimeSpan.FromMilliseconds(500).Milliseconds
            };
            mCheckIfZalnoroIsOpen.Tick +=
                (o, ev) =>
                {
                    if(Running)
                    {
                        // Stopped once the application is found, so the refresh runs once per
                        // appearance; OnZalnoroClosed starts polling again.
                        mCheckIfZalnoroIsOpen.Stop();
                        RefreshAndCheckAvailableCommands();
                    }
                };

            if(Running)
            {
                RefreshAndCheckAvailableCommands();
            }
            else
            {
                mCheckIfZalnoroIsOpen.Start();
            }
        }

        public event Action LoggedOff;
        void OnLoggedOff()
        {
            mMainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, LoggedOff);
        }

        public void RefreshAndCheckAvailableCommands()
        {
            // Must create the ZALNORO.APPLICATION object to get an update on whether the user is logged on
            mZalnoroApp = new DfsZalnoro.Application();

            RegisterEvents();

            try
            {
                // When the user is not logged in, nothing is sent and the ribbon keeps its current
                // states.
                if(mZalnoroApp.IsLoggedIn)
                {
                    // Userpref needed to indicate which region the Ribbon button states we should check

                    mReqExecutor.ExecuteRequests();
                }
            }
            catch(COMException)
            {
                // Covers a COM failure while reading IsLoggedIn; the request executor catches its
                // own COM errors.
                Console.Error.WriteLine("An error occurred refreshing available commands");
            }
        }

        #region Private

        private Dispatcher mMainThreadDispatcher;
        private DfsZalnoro.Application mZalnoroApp;
        private Timer mCheckIfZalnoroIsOpen;

        #endregion

        /// <summary>
        /// Posts the refresh to the dispatcher captured at construction instead of running it on
        /// the calling thread.
        /// </summary>
        private void OnLoggedInChanged()
        {
            // Force execution of LogInStateChanged on main Excel thread
            mMainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    RefreshAndCheckAvailableCommands();
                }));

        }

        /// <summary>
        /// Raises LoggedOff and restarts the 500 ms polling, so the next start of the application
        /// triggers a refresh again.
        /// </summary>
        private void OnZalnoroClosed()
        {
            // Force execution onto main Excel thread
            mMainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(
                    () =>
                    {
                        LoggedOff();

                        mCheckIfZalnoroIsOpen.Start();
                    }));
        }
    }
}
