/*
 * Drives RequestManager from typed lines. The commands request, watch and updates create a Request
 * for a named method with its parameters and Execute it, next executes the latest Request again,
 * and stop ends its update watch. Program.ReadLine pumps the message queues between lines, and a
 * failed command prints its message while the loop goes on.
 */
using System;
using System.Linq;
using ZalteRen;

namespace Host
{
    /// <summary>005's API as its script callers use it: typed lines create a method, Execute it and print its rows.</summary>
    class RequestHost
    {
        readonly RequestManager mManager = new RequestManager();
        /// <summary>
        /// The Request made last by Create. Until one exists, next and stop fall through to Shared
        /// and are reported as unknown commands.
        /// </summary>
        Request mRequest;

        public int Run()
        {
            Console.WriteLine("Commands: request|watch|updates <Method> [Name=Value ...]   e.g. request PricingQuoteExGet SecurityText=BHP.ASX");
            Console.WriteLine("  (page=N sets the page size, from=<value>|<value> the bookmark) | next | stop");
            Console.WriteLine("  publish <api method> <key> <column> <value> | login | logoff | quit");
            string line;
            while ((line = Program.ReadLine(() => { })) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length >= 2 && (words[0] == "request" || words[0] == "watch" || words[0] == "updates"))
                        Execute(Create(words));
                    else if (words.Length == 1 && words[0] == "next" && mRequest != null)
                        Execute(mRequest);
                    else if (words.Length == 1 && words[0] == "stop" && mRequest != null)
                        mRequest.StopWatchingUpdates();
                    else if (words.Length > 0 && !Program.Shared(words))
                        Console.WriteLine("unknown command");
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            return 0;
        }

        Request Create(string[] words)
        {
            // watch gives HistoricalAndUpdates, updates gives UpdatesOnly and request gives
            // HistoricalOnly.
            RequestDataType type = words[0] == "watch" ? RequestDataType.HistoricalAndUpdates
                : words[0] == "updates" ? RequestDataType.UpdatesOnly : RequestDataType.HistoricalOnly;
            Request request = mManager.CreateMethod("ZALNORO", "", words[1], type);
            request.DataUpdate += () => Print("update", request.Output.UpdateRows.GetAvailableFields(), request.Output.UpdateRows.GetRowsAndRemove(-1));
            // Each word splits at its first '=' only, so Code=A=B adds parameter Code with value
            // A=B.
            foreach (string[] pair in words.Skip(2).Select(w => w.Split(new[] { '=' }, 2)))
            {
                // page=25 sets PageSizeMaximum to 25, and a value that is not a number throws
                // FormatException for Run to print. from=X|Y hands X and Y to the bookmark's
                // fields in their available order, which is the order in which Execute prints the
                // NextBookmark lines.
                if (pair[0] == "page")
                    request.Input.Header.Set("PageSizeMaximum", int.Parse(pair[1]));
                else if (pair[0] == "from")
                    request.Input.Bookmark.Set(request.Input.Bookmark.GetAvailableFields(), pair[1].Split('|'));
                else
                    request.Input.Parameters.Add(pair[0], pair[1]);
            }
            return mRequest = request;
        }

        static void Execute(Request request)
        {
            request.Execute();
            Console.WriteLine(request.RequestState + ", " + request.PagingState + ", " + request.UpdateState);
            if (request.RequestState == RequestState.DataError)
            {
                Console.WriteLine("error: " + request.Output.Error.Get("Message"));
                return;
            }
            object fields = request.Output.DataRows.GetAvailableFields();
            Print("row", fields, request.Output.DataRows.GetRows(fields));
            // The bookmark is printed only when it holds fields, and its values can be fed back
            // with from=.
            if (request.Output.NextBookmark.GetCount() > 0)
                foreach (object field in (Array)request.Output.NextBookmark.GetAvailableFields())
                    Console.WriteLine("NextBookmark " + field + " = " + request.Output.NextBookmark.Get(field));
        }

        static void Print(string label, object fields, object rows)
        {
            // Rows that are not a two-dimensional array print only the header line. Otherwise
            // dimension 0 is the row and dimension 1 the field, so a 2 by 3 array prints two lines
            // of three values each.
            object[,] values = rows as object[,];
            Console.WriteLine(label + "s: " + string.Join(" | ", ((Array)fields).Cast<object>()));
            for (int i = 0; values != null && i < values.GetLength(0); i++)
                Console.WriteLine(label + " " + i + ": " + string.Join(" | ", Enumerable.Range(0, values.GetLength(1)).Select(j => values[i, j])));
        }
    }
}
