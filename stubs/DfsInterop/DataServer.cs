// Stand-in for the terminal's data server: a small working replacement that answers from the method
// table in Methods.xml (beside this assembly). Session starts issue keys that later requests are
// checked against (an unknown key or desktop token gets error 25033, a key issued before the last
// log-in 25034); metadata comes from the table; a data request returns the rows that match its
// parameters, paged by the header's page size from its bookmark or where the last page ended; a
// watched request, or one for a method's updates form, gets an update whenever Publish changes one of
// its rows; a method in NotEntitled is refused; a method with a Delay answers that many seconds late.
// Answers are delivered in order on the server's own thread, as SDO variants (RequestVariant) or as
// SOAP (RequestSoap; DataServer.Soap.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace DfsCmd
{
    public static partial class DataServer
    {
        public const string DefaultServer = "local";
        public const int ErrorSessionKeyInvalid = 25033;
        public const int ErrorTimestampOutOfIntegrityWindow = 25034;
        public const int ErrorInvalidMethod = 25001;
        public const int ErrorInvalidParameterValue = 25002;
        public const int ErrorNotEntitled = 25003;

        /// <summary>Methods that the signed-in user is not entitled to: their requests are refused.</summary>
        public static readonly HashSet<string> NotEntitled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Request status passed with each event.
        const int StatusPart = 1, StatusFinished = 2, StatusWatching = 3, StatusTerminated = 5;
        // Status code carried in the answer's status data.
        const int CodeDataReady = 0, CodeMorePagesFollow = 1, CodeGoingToWatch = 2, CodeWatching = 3;
        // Header field ids.
        const ushort HdrSessionKey = 2755, HdrIdentity = 893, HdrPageSize = 1316, HdrWatch = 2020, HdrBookmark = 5281;
        const ushort F_FIELDNAME = 789, F_VALUE = 16;

        public enum MetaDataKind { Methods, Columns, Parameters }

        static readonly Dictionary<string, ushort> s_headerIds = new Dictionary<string, ushort>(StringComparer.OrdinalIgnoreCase) { { "SessionKey", HdrSessionKey }, { "Identity", HdrIdentity }, { "PageSizeMaximum", HdrPageSize }, { "Watch", HdrWatch } };

        public class Column
        {
            public string Name, Type;
            public ushort FieldId;
            public int Key, Bookmark;
        }

        public class Parameter
        {
            public string Name, Type, Match;
            public ushort FieldId;
        }

        public class Method
        {
            public string Name, Description;
            public bool Updates, Hidden, Search;
            public int Delay;
            public List<Parameter> Parameters = new List<Parameter>();
            public List<Column> Columns = new List<Column>();
            public List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();
        }

        class Watch
        {
            public Reply Reply;
            public Method Method;
            public List<int> Rows;
        }

        static readonly object s_lock = new object();
        static readonly BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
        static readonly Dictionary<string, string> s_sessionKeyToToken = new Dictionary<string, string>();
        static readonly Dictionary<string, int> s_cursors = new Dictionary<string, int>();
        static readonly Dictionary<string, Watch> s_watches = new Dictionary<string, Watch>();
        public static readonly Dictionary<string, Method> Methods = Load(Path.Combine(Path.GetDirectoryName(typeof(DataServer).Assembly.Location), "Methods.xml"));

        static DataServer()
        {
            Thread thread = new Thread(() => { foreach (Action action in s_queue.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.Name = "DataServer";
            thread.Start();
        }

        static Dictionary<string, Method> Load(string path)
        {
            Dictionary<string, Method> methods = new Dictionary<string, Method>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement m in XDocument.Load(path).Root.Elements("Method"))
            {
                Method method = new Method
                {
                    Name = (string)m.Attribute("Name"),
                    Description = (string)m.Attribute("Description") ?? "",
                    Updates = (bool?)m.Attribute("Updates") ?? false,
                    Hidden = (bool?)m.Attribute("Hidden") ?? false,
                    Search = (bool?)m.Attribute("Search") ?? false,
                    Delay = (int?)m.Attribute("Delay") ?? 0
                };
                foreach (XElement p in m.Elements("Parameter"))
                    method.Parameters.Add(new Parameter { Name = (string)p.Attribute("Name"), Type = (string)p.Attribute("Type") ?? "String", FieldId = (ushort)(int)p.Attribute("FieldId"), Match = (string)p.Attribute("Match") });
                foreach (XElement c in m.Elements("Column"))
                    method.Columns.Add(new Column { Name = (string)c.Attribute("Name"), Type = (string)c.Attribute("Type") ?? "String", FieldId = (ushort)(int)c.Attribute("FieldId"), Key = (int?)c.Attribute("Key") ?? 0, Bookmark = (int?)c.Attribute("Bookmark") ?? 0 });
                foreach (XElement r in m.Elements("Row"))
                    method.Rows.Add(r.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));
                methods[method.Name] = method;
            }
            return methods;
        }

        internal static void Post(Action action)
        {
            s_queue.Add(action);
        }

        /// <summary>
        /// Changes one cell of a row (found by the method's key column) and sends the changed row to
        /// every request watching it.
        /// </summary>
        public static void Publish(string method, string key, string column, string value)
        {
            Method m = Methods[method];
            Post(() =>
            {
                Column keyColumn = m.Columns.First(c => c.Key > 0);
                int row = m.Rows.FindIndex(r => string.Equals(Cell(r, keyColumn.Name), key, StringComparison.OrdinalIgnoreCase));
                if (row < 0) return;
                List<KeyValuePair<string, Watch>> watches;
                lock (s_lock)
                {
                    m.Rows[row][column] = value;
                    watches = s_watches.Where(w => w.Value.Method == m && w.Value.Rows.Contains(row)).ToList();
                }
                foreach (KeyValuePair<string, Watch> w in watches)
                    w.Value.Reply.Update(m, row);
            });
        }

        internal static void MetaData(MetaDataSoapRequest requester, string requestId, string token, string methodName, MetaDataKind kind)
        {
            VariantReply reply = new VariantReply { Requester = requester, RequestId = requestId };
            if (token == null || token != DfsZalnoro.Application.Token)
            {
                reply.Error(ErrorSessionKeyInvalid, "The desktop web services session token is invalid", methodName);
                return;
            }
            if (kind == MetaDataKind.Methods)
            {
                List<object[]> rows = new List<object[]>();
                foreach (Method m in Methods.Values)
                {
                    rows.Add(new object[] { "zalnoro", m.Name, m.Description, m.Hidden, m.Updates, false, true });
                    if (m.Updates)
                        rows.Add(new object[] { "zalnoro", m.Name + "Updates", m.Description, m.Hidden, false, true, true });
                }
                requester.OnResponse(requestId, StatusFinished, Answer(Sdo(new ushort[] { 4980, 4969, 4978, 5861, 3678, 6699, 60 }, new[] { "String", "String", "String", "Boolean", "Boolean", "Boolean", "Boolean" }, rows)), false);
                return;
            }
            Method method = Find(methodName);
            if (method == null)
            {
                reply.Error(ErrorInvalidMethod, "Invalid method [" + methodName + "]", methodName);
                return;
            }
            object sdo;
            if (kind == MetaDataKind.Columns)
                sdo = Sdo(new ushort[] { 789, 4129, 4972, 3155, 4173, 5281, 2875 }, new[] { "String", "String", "Boolean", "Int32", "Int32", "Int32", "Boolean" },
                    method.Columns.Select(c => new object[] { c.Name, c.Type, true, c.Key, (int)c.FieldId, c.Bookmark, false }).ToList());
            else
                sdo = Sdo(new ushort[] { 4973, 4129, 4972, 4971, 4970, 4173 }, new[] { "String", "String", "Boolean", "Boolean", "Int32", "Int32" },
                    method.Parameters.Select(p => new object[] { p.Name, p.Type, false, true, -1, (int)p.FieldId }).ToList());
            requester.OnResponse(requestId, StatusFinished, Answer(sdo), false);
        }

        /// <summary>A method of the table, or its updates ("...Updates") form, which has the same columns.</summary>
        static Method Find(string name)
        {
            Method method;
            if (name == null) return null;
            if (Methods.TryGetValue(name, out method)) return method;
            return name.EndsWith("Updates") && Methods.TryGetValue(name.Substring(0, name.Length - 7), out method) ? method : null;
        }

        internal static void Execute(MetaDataSoapRequest requester, string requestId, object[] request)
        {
            Serve(new VariantReply { Requester = requester, RequestId = requestId }, (string)request[0], ReadHeader(request[1]), ReadParameters(request[2]));
        }

        /// <summary>A request as the terminal's client hands it on: the method, its header values by id and its parameters.</summary>
        static void Serve(Reply reply, string name, Dictionary<ushort, object> header, Dictionary<string, List<string>> parameters)
        {
            switch (name)
            {
                case "ZalnoroSessionStart":
                    if (!parameters.ContainsKey("Password") || parameters["Password"][0] != DfsZalnoro.Application.Token)
                        reply.Error(ErrorSessionKeyInvalid, "The desktop web services session token is invalid", name);
                    else
                        reply.Key(name, HdrIdentity, NewKey());
                    return;
                case "ServiceSessionStart":
                    if (!parameters.ContainsKey("ZALNOROSessionKey") || KeyError(parameters["ZALNOROSessionKey"][0]) != 0)
                        reply.Error(ErrorSessionKeyInvalid, "The session key is invalid", name);
                    else
                        reply.Key(name, HdrSessionKey, NewKey());
                    return;
                case "RequestTerminate":
                    lock (s_lock)
                    {
                        s_watches.Remove(reply.RequestId);
                        s_cursors.Remove(reply.RequestId);
                    }
                    reply.Terminated();
                    return;
                case "ZalnoroSessionEnd":
                    return;
            }
            object key;
            if (!header.TryGetValue(HdrIdentity, out key)) header.TryGetValue(HdrSessionKey, out key);
            int keyError = KeyError(key as string);
            if (keyError != 0)
            {
                reply.Error(keyError, keyError == ErrorSessionKeyInvalid ? "The session key is invalid" : "The session key was issued before the last log-in", name);
                return;
            }
            Method method = Find(name);
            if (method == null)
            {
                reply.Error(ErrorInvalidMethod, "Invalid method [" + name + "]", name);
                return;
            }
            lock (s_lock)
            {
                if (NotEntitled.Contains(method.Name))
                {
                    reply.Error(ErrorNotEntitled, "Not entitled to [" + name + "]", name);
                    return;
                }
            }
            List<int> rows;
            string badValue;
            lock (s_lock) rows = Match(method, parameters, out badValue);
            if (badValue != null)
            {
                reply.Error(ErrorInvalidParameterValue, "No data for [" + badValue + "]", name);
                return;
            }
            // A method's updates form is watched by its nature and has no historical rows.
            bool updatesOnly = method.Updates && !string.Equals(name, method.Name, StringComparison.OrdinalIgnoreCase);
            int start;
            lock (s_lock) if (!s_cursors.TryGetValue(reply.RequestId, out start)) start = 0;
            object bookmark;
            if (header.TryGetValue(HdrBookmark, out bookmark))
            {
                // The bookmark comes as column names and values, as the parameters do.
                Dictionary<string, List<string>> values = ReadParameters(bookmark);
                start = Math.Max(0, rows.FindIndex(r => r >= 0 && values.All(v => string.Equals(Cell(method.Rows[r], v.Key), v.Value[0], StringComparison.OrdinalIgnoreCase))));
            }
            object pageSize;
            int size = header.TryGetValue(HdrPageSize, out pageSize) && pageSize is int && (int)pageSize > 0 ? (int)pageSize : int.MaxValue;
            List<int> page = updatesOnly ? new List<int>() : rows.Skip(start).Take(size).ToList();
            bool more = start + page.Count < rows.Count && !updatesOnly;
            object watch;
            bool watching = updatesOnly || !more && method.Updates && header.TryGetValue(HdrWatch, out watch) && Convert.ToInt32(watch) != 0;
            lock (s_lock)
            {
                if (more) s_cursors[reply.RequestId] = start + page.Count;
                else s_cursors.Remove(reply.RequestId);
                if (watching) s_watches[reply.RequestId] = new Watch { Reply = reply, Method = method, Rows = rows };
            }
            Action answer = () => reply.Rows(name, method, page, more ? CodeMorePagesFollow : watching ? CodeGoingToWatch : CodeDataReady, more ? rows[start + page.Count] : -1);
            if (method.Delay > 0)
                System.Threading.Tasks.Task.Delay(method.Delay * 1000).ContinueWith(t => Post(answer));
            else
                answer();
        }

        /// <summary>How an answer goes back: as the SDO variants of RequestVariant, or as SOAP.</summary>
        abstract class Reply
        {
            public MetaDataSoapRequest Requester;
            public string RequestId;
            public abstract void Error(int number, string message, string method);
            public abstract void Key(string method, ushort fieldId, string key);
            /// <summary>A page of rows; nextRow is the first row of the next page, or -1.</summary>
            public abstract void Rows(string name, Method method, List<int> rows, int code, int nextRow);
            public abstract void Update(Method method, int row);
            public abstract void Terminated();
        }

        class VariantReply : Reply
        {
            public override void Error(int number, string message, string method)
            {
                object error = Sdo(new ushort[] { 720, 66, 3867, 2169, 940, 4889 }, new[] { "String", "Int32", "String", "String", "String", "String" },
                    new List<object[]> { new object[] { message, number, "DataServer", "zalnoro", DefaultServer, method } });
                Requester.OnResponse(RequestId, StatusFinished, Answer(error), true);
            }

            public override void Key(string method, ushort fieldId, string key)
            {
                Requester.OnResponse(RequestId, StatusFinished, Answer(Sdo(new[] { fieldId }, new[] { "String" }, new List<object[]> { new object[] { key } })), false);
            }

            public override void Rows(string name, Method method, List<int> rows, int code, int nextRow)
            {
                object nextBookmark = nextRow >= 0 && method.Columns.Any(c => c.Bookmark > 0) ? RowsSdo(method, new List<int> { nextRow }, c => c.Bookmark > 0) : null;
                Requester.OnResponse(RequestId, StatusFinished, new object[] { new object[] { code, nextBookmark, null }, RowsSdo(method, rows) }, false);
            }

            public override void Update(Method method, int row)
            {
                Requester.OnUpdate(RequestId, StatusWatching, new object[] { new object[] { CodeWatching, null, null }, RowsSdo(method, new List<int> { row }) }, row);
            }

            public override void Terminated()
            {
                Requester.OnResponse(RequestId, StatusTerminated, null, false);
            }
        }

        /// <summary>
        /// The rows that the given parameters match: a parameter's Match template (e.g.
        /// "{SecurityCode}.{Exchange}") filled from the row equals one of its values. Rows come in
        /// the order of the first parameter's values; the others filter them. Parameters without a
        /// template do not filter. A value that matches no row is reported through badValue. A
        /// search method instead answers one row a value, the first whose template contains it, or
        /// -1 (an error row) where none does.
        /// </summary>
        static List<int> Match(Method method, Dictionary<string, List<string>> parameters, out string badValue)
        {
            badValue = null;
            List<int> rows = null;
            foreach (Parameter p in method.Parameters.Where(p => p.Match != null && parameters.ContainsKey(p.Name)))
            {
                Func<int, string, bool> hit = (row, value) =>
                {
                    string text = Fill(p.Match, method.Rows[row]);
                    return method.Search ? text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0 : string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
                };
                List<string> values = parameters[p.Name];
                IEnumerable<int> all = Enumerable.Range(0, method.Rows.Count);
                if (method.Search)
                    return values.Select(v => all.Where(r => hit(r, v)).DefaultIfEmpty(-1).First()).ToList();
                badValue = values.FirstOrDefault(v => !all.Any(r => hit(r, v)));
                if (badValue != null) return null;
                rows = rows == null ? values.SelectMany(v => all.Where(r => hit(r, v))).Distinct().ToList() : rows.Where(r => values.Any(v => hit(r, v))).ToList();
            }
            return rows ?? Enumerable.Range(0, method.Rows.Count).ToList();
        }

        static string Fill(string template, Dictionary<string, string> row)
        {
            foreach (KeyValuePair<string, string> cell in row)
                template = template.Replace("{" + cell.Key + "}", cell.Value);
            return template;
        }

        static string Cell(Dictionary<string, string> row, string column)
        {
            string value;
            return row.TryGetValue(column, out value) ? value : null;
        }

        static string NewKey()
        {
            string key = Guid.NewGuid().ToString();
            lock (s_lock) s_sessionKeyToToken[key] = DfsZalnoro.Application.Token;
            return key;
        }

        /// <summary>
        /// 0 for a key issued under the current desktop token, 25034 for one issued before the last
        /// log-in, 25033 for an unknown key.
        /// </summary>
        static int KeyError(string key)
        {
            string token;
            lock (s_lock)
                if (key == null || !s_sessionKeyToToken.TryGetValue(key, out token)) return ErrorSessionKeyInvalid;
            return token != null && token == DfsZalnoro.Application.Token ? 0 : ErrorTimestampOutOfIntegrityWindow;
        }

        static object[] Answer(object sdo)
        {
            return new object[] { new object[] { CodeDataReady, null, null }, sdo };
        }

        static object RowsSdo(Method method, List<int> rows, Func<Column, bool> which = null)
        {
            List<Column> columns = method.Columns.Where(which ?? (c => true)).ToList();
            List<object[]> data;
            Dictionary<string, string> noMatch = new Dictionary<string, string> { { "ErrorNumber", ErrorInvalidParameterValue.ToString() } };
            lock (s_lock) data = rows.Select(r => columns.Select(c => Typed(Cell(r < 0 ? noMatch : method.Rows[r], c.Name), c.Type)).ToArray()).ToList();
            return Sdo(columns.Select(c => c.FieldId).ToArray(), columns.Select(c => c.Type).ToArray(), data);
        }

        /// <summary>An SDO as the terminal's client passes it: { {version, topic}, {ids; types}, rows }.</summary>
        static object Sdo(ushort[] fieldIds, string[] types, List<object[]> rows)
        {
            object[,] header = new object[2, fieldIds.Length];
            for (int c = 0; c < fieldIds.Length; c++)
            {
                header[0, c] = fieldIds[c];
                header[1, c] = CpType(types[c]);
            }
            object[,] data = new object[rows.Count, fieldIds.Length];
            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < fieldIds.Length; c++)
                    data[r, c] = rows[r][c];
            return new object[] { new object[] { (byte)8, (ushort)0xFFFF }, header, rows.Count == 0 ? null : data };
        }

        static ushort CpType(string type)
        {
            switch (type)
            {
                case "Int16": case "Boolean": return 2;
                case "Float": return 3;
                case "Double": return 4;
                case "Int32": case "Date": case "Time": return 5;
                case "DateTime": case "DateTimeMS": case "TimeMS": return 11;
                case "Int64": return 12;
                default: return 1;
            }
        }

        static object Typed(string value, string type)
        {
            if (value == null) return null;
            if (value == "") return type == "String" ? "" : (object)DBNull.Value;
            CultureInfo ci = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "Int16": return short.Parse(value, ci);
                case "Int32": return int.Parse(value, ci);
                case "Int64": return long.Parse(value, ci);
                case "Float": return float.Parse(value, ci);
                case "Double": return double.Parse(value, ci);
                case "Boolean": return bool.Parse(value);
                case "Date": case "Time": case "DateTime": case "DateTimeMS": case "TimeMS": return DateTime.Parse(value, ci);
                default: return value;
            }
        }

        static Dictionary<ushort, object> ReadHeader(object sdo)
        {
            Dictionary<ushort, object> values = new Dictionary<ushort, object>();
            object[] array = sdo as object[];
            object[,] header = array?[1] as object[,], data = array?[2] as object[,];
            if (header == null || data == null) return values;
            for (int c = 0; c < header.GetLength(1); c++)
                values[(ushort)header[0, c]] = data[0, c];
            return values;
        }

        /// <summary>Parameters as name/value rows; a name given several times has several values.</summary>
        static Dictionary<string, List<string>> ReadParameters(object sdo)
        {
            Dictionary<string, List<string>> values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            object[] array = sdo as object[];
            object[,] header = array?[1] as object[,], data = array?[2] as object[,];
            if (header == null || data == null) return values;
            int name = 0, value = 1;
            for (int c = 0; c < header.GetLength(1); c++)
            {
                if ((ushort)header[0, c] == F_FIELDNAME) name = c;
                if ((ushort)header[0, c] == F_VALUE) value = c;
            }
            for (int r = 0; r < data.GetLength(0); r++)
            {
                string key = data[r, name] as string;
                if (key == null) continue;
                if (!values.ContainsKey(key)) values[key] = new List<string>();
                values[key].Add(data[r, value] as string);
            }
            return values;
        }
    }
}
