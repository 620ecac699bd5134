/*
 * Plays Excel for TelnoTo.RtdServer on one thread. Typed connect and disconnect lines become
 * ConnectData and DisconnectData calls. Between lines, the idle step checks a flag that
 * UpdateNotify sets and then pulls changed values with RefreshData. Quitting or the end of input
 * terminates and disposes the server.
 */
using System;
using System.Linq;
using TelnoTo;

namespace Host
{
    /// <summary>
    /// Excel's RTD part: creates TelnoTo.RtdServer, hands it a callback, passes typed formulas to
    /// ConnectData and calls RefreshData when UpdateNotify comes.
    /// </summary>
    class RtdHost : IRTDUpdateEvent
    {
        bool mNotified;
        public void UpdateNotify() { mNotified = true; }
        public int HeartbeatInterval { get; set; }
        public void Disconnect() { }

        public int Run()
        {
            RtdServer server = new RtdServer();
            server.ServerStart(this);
            Console.WriteLine("RTD server started. Commands:");
            Console.WriteLine("  connect <topic> <method> <columns> <row> <name> <value> ...   e.g. connect 1 Quote Last 0 SecurityText BHP.ASX");
            Console.WriteLine("  disconnect <topic> | publish <api method> <key> <column> <value> | login | logoff | quit");
            string line;
            while ((line = Program.ReadLine(() => Refresh(server))) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length >= 5 && words[0] == "connect")
                    {
                        // Everything after the topic number goes to ConnectData as its strings:
                        // connect 1 Quote Last 0 SecurityText BHP.ASX gives topic 1 and the five
                        // strings Quote, Last, 0, SecurityText and BHP.ASX.
                        Array strings = words.Skip(2).ToArray();
                        bool newValues = false;
                        Console.WriteLine("topic " + words[1] + " = " + Show(server.ConnectData(int.Parse(words[1]), ref strings, ref newValues)));
                    }
                    else if (words.Length == 2 && words[0] == "disconnect")
                        server.DisconnectData(int.Parse(words[1]));
                    else if (words.Length > 0 && !Program.Shared(words))
                        Console.WriteLine("unknown command");
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            server.ServerTerminate();
            server.Dispose();
            return 0;
        }

        void Refresh(RtdServer server)
        {
            if (!mNotified) return;
            // Cleared before RefreshData, so a notify raised while refreshing is kept for the next
            // idle step.
            mNotified = false;
            int count = 0;
            // Row 0 of the result holds topic ids and row 1 their values, one column per topic for
            // the first count columns.
            object[,] data = (object[,])server.RefreshData(ref count);
            for (int i = 0; i < count; i++)
                Console.WriteLine("topic " + data[0, i] + " = " + Show(data[1, i]));
        }

        static string Show(object value)
        {
            // Values print with each U+001E character replaced by '|'.
            return Convert.ToString(value).Replace('\u001e', '|');
        }
    }
}
