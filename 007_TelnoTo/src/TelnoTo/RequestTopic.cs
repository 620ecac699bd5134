using System.Collections.Generic;

namespace TelnoTo
{
    /// <summary>
    /// TopicId for Excel and the list of parameters and columns that the XLL specified in the
    /// call to RTD.
    /// </summary>
    class RequestTopic 
    {
        /// <summary>
        /// Columns holds indices into the method's column list, not column names.
        /// </summary>
        public RequestTopic(int topicId, Dictionary<string, string> parameters, List<int> cols)
        {
            TopicId = topicId;
            Parameters = parameters;
            Columns = cols;
        }

        public int TopicId { get; private set; }
        public Dictionary<string, string> Parameters { get; private set; }
        public List<int> Columns { get; private set; }
    }
}
