/*
 * Pairs a topic id with the data Refresh produced for it.
 */
namespace TelnoTo
{
    class UpdatedTopic
    {
        public int mTopicId;
        public object mData;

        public UpdatedTopic(int topicId, object data)
        {
            mTopicId = topicId;
            mData = data;
        }
    }
}
