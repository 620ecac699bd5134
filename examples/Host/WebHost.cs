/*
 * Starts the desktop web service and keeps it running while each console line is handed to
 * Program.Shared as space-separated words. Run returns 1 when Start fails, otherwise 0 once the
 * service has been stopped.
 */
using System;
using QuaveTix;

namespace Host
{
    /// <summary>The terminal's part for the desktop web service: Start with a settings string, print Url, take typed commands, Stop on Enter.</summary>
    class WebHost
    {
        public int Run(string settings)
        {
            ZalnoroDesktopWebService service = new ZalnoroDesktopWebService();
            string error;
            if (!service.Start(settings, out error))
            {
                Console.WriteLine(error);
                return 1;
            }
            // Start can succeed and still fill error, so a non-empty message is printed here too.
            if (error != "") Console.WriteLine(error);
            Console.WriteLine(service.Url);
            Console.WriteLine("Desktop token (the pw of WSDL.ASPX and MethodReference.ASPX, the Password of ZalnoroSessionStart): " + DfsZalnoro.Application.Token);
            Console.WriteLine("Commands: publish <api method> <key> <column> <value> | login | logoff; Enter stops.");
            string line;
            // The loop ends on a blank or whitespace-only line, or at end of input, where ReadLine
            // gives null.
            while (!string.IsNullOrWhiteSpace(line = Console.ReadLine()))
            {
                try
                {
                    if (!Program.Shared(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
                        Console.WriteLine("unknown command");
                }
                catch (Exception e)
                {
                    // A failing command only prints its message, and the loop keeps reading.
                    Console.WriteLine("error: " + e.Message);
                }
            }
            service.Stop(out error);
            return 0;
        }
    }
}
