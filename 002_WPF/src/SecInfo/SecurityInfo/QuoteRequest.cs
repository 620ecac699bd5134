/*
 * A request type sent on the Quote topic; it adds no members to Request.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    public class QuoteRequest : Request
    {
        public QuoteRequest()
        { }
    }
}
