/*
 * Gives the add-in's ribbon, hosted by ExcelHost, typed commands. list, click and image go through
 * the ribbon callbacks, while region, entitle, shutdown and the shared commands change DataServer
 * or the terminal.
 */
using System;
using DfsCmd;

namespace Host
{
    /// <summary>Typed commands for the add-in's ribbon in ExcelHost.</summary>
    class RibbonHost
    {
        public int Run()
        {
            // Sending Output to the console prints the add-in's InvalidateControl calls and macro
            // runs.
            ExcelHost excel = new ExcelHost { Output = Console.WriteLine };
            Console.WriteLine("Add-in loaded. Commands: list | click <id> | image <id> | region <AU|CA|none> | entitle <on|off>");
            Console.WriteLine("  login | logoff | shutdown (the terminal's events) | quit");
            string line;
            while ((line = Program.ReadLine(() => { })) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    // list replaces supertip newlines with spaces so each button stays on one
                    // line. region none publishes an empty string as the global region setting.
                    // entitle off adds the method to DataServer.NotEntitled and entitle on removes
                    // it, holding the set's lock while it changes.
                    if (words.Length == 1 && words[0] == "list")
                        foreach (string id in excel.ButtonIds)
                            Console.WriteLine(string.Format("{0,-32} enabled={1,-5} visible={2,-5} {3}", id, excel.Enabled(id), excel.Visible(id), excel.Supertip(id).Replace("\n", " ")));
                    else if (words.Length == 2 && words[0] == "click")
                        excel.Click(words[1]);
                    else if (words.Length == 2 && words[0] == "image")
                        Console.WriteLine(excel.Image(words[1]));
                    else if (words.Length == 2 && words[0] == "region")
                        DataServer.Publish("UserSettingGet", @"CommonSettings\GlobalRegion", "SettingValue", words[1] == "none" ? "" : words[1]);
                    else if (words.Length == 2 && words[0] == "entitle")
                        lock (DataServer.NotEntitled)
                            if (words[1] == "on") DataServer.NotEntitled.Remove("SecurityConsensusEstimatesForecastPeriodTypeGet");
                            else DataServer.NotEntitled.Add("SecurityConsensusEstimatesForecastPeriodTypeGet");
                    else if (words.Length == 1 && words[0] == "shutdown")
                        DfsZalnoro.Application.ShutDownTerminal();
                    else if (words.Length > 0 && !Program.Shared(words))
                        Console.WriteLine("unknown command");
                }
                catch (Exception e)
                {
                    // The type name is printed because ExcelHost rethrows the add-in's own
                    // exceptions, and an unknown id given to image throws
                    // InvalidOperationException.
                    Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
                }
            }
            return 0;
        }
    }
}
