/*
 * Describes one request: the method name and parameters to send, the callbacks for its result, and
 * the Request last sent for it, which is null until the first execution.
 */
using ZalteRen;
using System;
using System.Collections.Generic;

namespace ExcelAddIn
{
    class RequestObject
    {
        public string                       RequestName { get; set; }
        public ZalteRen.Request       Request { get; set; }
        public List<Parameter>              Parameters { get; private set; } = new List<Parameter>();
        public Action                       Success;
        public Action                       Error;
    }
}
