/*
 * An exception that carries an ErrorId next to its message, so handlers can branch on the id
 * instead of parsing text. Through serialization, the id is stored as an int under the name
 * "m_nErrID" and read back when the exception is rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace ZalteRen
{
    [Serializable]
    class InternalException : Exception
    {
        public InternalException(ErrorId errID, string strMessage) : base (strMessage)
        {
            m_nErrID = errID;
        }
        protected InternalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                m_nErrID = (ErrorId)info.GetInt32("m_nErrID");
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            if (info != null)
            {
                // Uses the same name that the serialization constructor reads; renaming only one
                // of them breaks the round trip.
                info.AddValue("m_nErrID", (int)m_nErrID);
            }
        }

        private ErrorId m_nErrID;

        public ErrorId ErrorID
        {
            get
            {
                return m_nErrID;
            }
        }
    }
}
