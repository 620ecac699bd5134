// Stand-in for the running terminal (DfsZalnoro.Application of the terminal's COM type library): a
// sign-in service in effect, so it is not rebuilt. Logged in by default; the environment setting
// ZALNORO_TERMINAL=offline|loggedoff starts it otherwise, and LogIn/LogOff/ShutDownTerminal change
// the state and raise the events.
using System;
using System.Collections.Generic;

namespace DfsZalnoro
{
    public class Application
    {
        static readonly object s_lock = new object();
        static readonly List<WeakReference<Application>> s_instances = new List<WeakReference<Application>>();
        static string s_setting = (Environment.GetEnvironmentVariable("ZALNORO_TERMINAL") ?? "").ToLowerInvariant();

        public static bool Online = s_setting != "offline";
        public static bool LoggedInState = s_setting != "offline" && s_setting != "loggedoff";
        public static string Token = LoggedInState ? Guid.NewGuid().ToString() : null;

        public event IZalnoroApplicationEvents_LoggedInEventHandler LoggedIn;
        public event IZalnoroApplicationEvents_LoggedOffEventHandler LoggedOff;
        public event IZalnoroApplicationEvents_ShutDownEventHandler ShutDown;

        public Application()
        {
            lock (s_lock) s_instances.Add(new WeakReference<Application>(this));
        }

        public bool IsOnline { get { return Online; } }
        public bool IsLoggedIn { get { return Online && LoggedInState; } }
        public string DesktopWebServicesSessionToken { get { return IsLoggedIn ? Token : null; } }

        /// <summary>Logs in with a new desktop token: sessions opened under the old one end.</summary>
        public static void LogIn()
        {
            Online = true;
            LoggedInState = true;
            Token = Guid.NewGuid().ToString();
            Raise(a => a.LoggedIn);
        }

        public static void LogOff()
        {
            LoggedInState = false;
            Token = null;
            Raise(a => a.LoggedOff);
        }

        public static void ShutDownTerminal()
        {
            Online = false;
            LoggedInState = false;
            Token = null;
            Raise(a => a.ShutDown);
        }

        static void Raise(Func<Application, Delegate> handler)
        {
            List<Application> live = new List<Application>();
            lock (s_lock)
            {
                s_instances.RemoveAll(w => { Application a; if (!w.TryGetTarget(out a)) return true; live.Add(a); return false; });
            }
            foreach (Application a in live)
                handler(a)?.DynamicInvoke();
        }
    }
}
