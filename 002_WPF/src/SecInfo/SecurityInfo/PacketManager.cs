/*
 * Collects the packets of each request id, from the packet flagged first to the one flagged last,
 * and hands the full list to Response. An id must be registered with OnRequest before its packets
 * arrive; packets for any other id are dropped. An ErrPacket ends a request at once and raises
 * ErrorResponse. When a last packet completes the final pending id, AllResponsesReceived is
 * raised. OnClear forgets every pending id and partial list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    public class PacketManager
    {
        /// <summary>
        /// Partial packet lists by request id; an entry exists from a request's first packet until
        /// its last.
        /// </summary>
        Dictionary<int, List<SDO>> m_currentResponses;
        /// <summary>
        /// Ids registered by OnRequest and not yet finished by a last packet or an error packet.
        /// </summary>
        List<int> m_pendingRequests;

        public delegate void ResponseHandler(List<SDO> packets, int nRequestId);
        public event ResponseHandler Response;

        public delegate void AllResponsesReceivedHandler();
        public event AllResponsesReceivedHandler AllResponsesReceived;

        public delegate void DataErrorHandler(SDO errPacket, int nRequestId);
        public event DataErrorHandler ErrorResponse;

        public PacketManager()
        {
            m_currentResponses = new Dictionary<int, List<SDO>>();
            m_pendingRequests = new List<int>();
        }

        public bool HasPendingRequests()
        {
            return (m_pendingRequests.Count > 0);
        }

        /// <summary>
        /// Registering an id that is already pending throws, so each id is tracked once.
        /// </summary>
        public void OnRequest(int nRequestId)
        {
            if (m_pendingRequests.Contains(nRequestId))
            {
                throw new ApplicationException(String.Format("PacketManager::OnRequest called more than once with the same request Id {0}", nRequestId));
            }
            m_pendingRequests.Add(nRequestId);
        }

        public void OnClear()
        {
            m_currentResponses.Clear();
            m_pendingRequests.Clear();
        }

        public void OnData(SDO sdo, int nRequestId)
        {
            // just ignore if we're not expecting it
            if (m_pendingRequests.Contains(nRequestId))
            {
                if (sdo.Topic == SdoTopic.ErrPacket)
                {
                    m_pendingRequests.Remove(nRequestId);
                    m_currentResponses.Remove(nRequestId);
                    if (ErrorResponse != null)
                    {
                        ErrorResponse(sdo, nRequestId);
                    }
                    return;
                }

                // A first packet opens the list, and a second first packet for the same id throws;
                // any other packet throws if no list is open.
                if (sdo.IsFirstPacket())
                {
                    if (m_currentResponses.ContainsKey(nRequestId))
                    {
                        throw new ApplicationException(String.Format("PacketManager received more than one \"first packet\" for request Id {0}", nRequestId));
                    }
                    m_currentResponses.Add(nRequestId, new List<SDO>());
                }
                else if (!m_currentResponses.ContainsKey(nRequestId))
                {
                    throw new ApplicationException(String.Format("PacketManager received a packet without a \"first packet\" for request Id {0}", nRequestId));
                }
                
                // Stores a new SDO built from the incoming packet rather than the packet object
                // itself.
                m_currentResponses[nRequestId].Add(new SDO(sdo));

                // A packet flagged both first and last makes a one-packet response.
                if (sdo.IsLastPacket())
                {
                    if (!sdo.IsFirstPacket() && (!m_currentResponses.ContainsKey(nRequestId)))
                    {
                        throw new ApplicationException(String.Format("PacketManager received a \"last packet\" without receiving a \"first packet\" for request Id {0}", nRequestId));
                    }
                    if (Response != null)
                    {
                        Response(m_currentResponses[nRequestId], nRequestId);
                    }
                    // The entry is removed only after the handlers have been given the list.
                    m_currentResponses.Remove(nRequestId);
                    m_pendingRequests.Remove(nRequestId);
                    if ((m_pendingRequests.Count == 0) && (AllResponsesReceived != null))
                    {
                        AllResponsesReceived();
                    }
                }
            }
        }
    }
}
