// Example host: plays Excel's part for the RTD server and the add-in, pumping the WinForms and WPF
// queues while it waits for typed commands, a script caller of 005, and the terminal's part for the desktop web service.
// Start: mono Host.exe rtd|ribbon|request|web [settings]
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;

namespace Host
{
    static class Program
    {
        static readonly BlockingCollection<string> s_lines = new BlockingCollection<string>();

        [STAThread]
        static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            if (mode == "web") return new WebHost().Run(args.Length > 1 ? args[1] : "");
            Thread reader = new Thread(() => { string line; while ((line = Console.ReadLine()) != null) s_lines.Add(line); s_lines.CompleteAdding(); });
            reader.IsBackground = true;
            reader.Start();
            switch (mode)
            {
                case "rtd": return new RtdHost().Run();
                case "ribbon": return new RibbonHost().Run();
                case "request": return new RequestHost().Run();
                default:
                    Console.WriteLine("usage: Host.exe rtd|ribbon|request|web [settings]");
                    return 2;
            }
        }

        /// <summary>Pumps both queues until a typed line arrives; null at the end of input.</summary>
        public static string ReadLine(Action idle)
        {
            while (true)
            {
                string line;
                if (s_lines.TryTake(out line, 20)) return line;
                if (s_lines.IsCompleted) return null;
                Pump();
                idle();
            }
        }

        /// <summary>The commands every mode shares: the data server's publish and the terminal's log-in and log-off.</summary>
        public static bool Shared(string[] words)
        {
            if (words.Length == 5 && words[0] == "publish")
                DfsCmd.DataServer.Publish(words[1], words[2], words[3], words[4]);
            else if (words.Length == 1 && words[0] == "login")
                DfsZalnoro.Application.LogIn();
            else if (words.Length == 1 && words[0] == "logoff")
                DfsZalnoro.Application.LogOff();
            else
                return false;
            return true;
        }

        public static void Pump()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
