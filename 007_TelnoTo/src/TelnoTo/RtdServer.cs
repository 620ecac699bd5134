/*
 * Runs as an Excel real-time data server through COM, passing each Excel call on to an
 * RtdDataService that it creates. The service is built with UpdateNotify as its callback. That
 * callback reaches Excel only between ServerStart, which stores Excel's update-event object, and
 * ServerTerminate, which clears it. After a notification Excel calls RefreshData, which collects
 * the changed topics and packs them into the two-row array Excel expects. The static registration
 * methods add extra registry entries when the assembly is registered for COM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;	//Registry

namespace TelnoTo
{
    /// <summary>
    /// The ProgId and Guid are the identities Excel uses to find and create this server.
    /// </summary>
    [ComVisible(true)]
    [ProgId("TelnoTo.RtdServer")]
    [Guid("62F1546C-745A-4085-B9E2-412029023DA9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IRtdServer))]
    public sealed class RtdServer : IRtdServer, IRtdServerMethod, IDisposable
    {
        private IRTDUpdateEvent mCallback;
        private RtdDataService mRtdDataService;

        public RtdServer()
            : base()
        {
            mRtdDataService = new RtdDataService(UpdateNotify);
        }

        #region IRtdServer Members

        public int ServerStart(IRTDUpdateEvent callback)
        {
            mCallback = callback;
            // A value of 1 reports a successful start to Excel.
            return 1; // return positive integer for success
        }

        public object ConnectData(int topicId, ref Array strings, ref bool newValues)
        {
            // if mConnectData is called, new values is always true
            newValues = true;
            return mRtdDataService.InitialConnect(topicId, ref strings);
        }

        /// <summary>
        /// Row 0 holds topic ids and row 1 holds their new values, with one column for each topic:
        /// two updated topics give a 2×2 array. topicCount is set to match.
        /// </summary>
        public Array RefreshData(ref int topicCount)
        {
            List<UpdatedTopic> updatedTopics = new List<UpdatedTopic>();
            mRtdDataService.Refresh(updatedTopics);
            topicCount = updatedTopics.Count;

            // Return a two-dimensional object
            object[,] data = new object[2, updatedTopics.Count()];
            int count = 0;
            foreach (UpdatedTopic topic in updatedTopics)
            {
                data[0, count] = topic.mTopicId;
                data[1, count] = topic.mData;
                count++;
            }
            return data;
        }

        public void DisconnectData(int topicId)
        {
            // called by Excel when it no longer wants to display data for a particular topic ID. 
            mRtdDataService.Disconnect(topicId);
        }

        /// <summary>
        /// Always returns 1, which reports the server as alive.
        /// </summary>
        public int Heartbeat()
        {
            return 1;
        }

        public void ServerTerminate()
        {
            mCallback = null;
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            mRtdDataService.Dispose();
        }

        #endregion

        #region IRtdServerMethod Members

        public Array GetMethodOutputColumns(string method)
        {
            return mRtdDataService.GetMethodOutputColumn(method);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Notifications that arrive before ServerStart or after ServerTerminate are dropped.
        /// </summary>
        private void UpdateNotify()
        {
            if (mCallback != null)
            {
                mCallback.UpdateNotify();
            }
        }

        #region COM Registration and Unregistration

        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            RegistryKey rk;
            // Creates the Programmable subkey under this class's CLSID, then points the
            // InprocServer32 default value at mscoree.dll in the system directory if that key
            // already exists.
            rk = Registry.ClassesRoot.CreateSubKey("CLSID\\{" + t.GUID.ToString().ToUpper() + "}\\Programmable");
            rk = Registry.ClassesRoot.OpenSubKey("CLSID\\{" + t.GUID.ToString().ToUpper() + "}\\InprocServer32", true);
            if (rk != null)
            {
                rk.SetValue("", Environment.SystemDirectory + @"\mscoree.dll", RegistryValueKind.String);
            }
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            // Removes only the Programmable subkey that RegisterFunction created.
            Registry.ClassesRoot.DeleteSubKey("CLSID\\{" + t.GUID.ToString().ToUpper() + "}\\Programmable");
        }

        #endregion

        #endregion
    }
}
