/*
 * Wraps a Queue<T> so that every enqueue, dequeue and count runs while holding the monitor lock on
 * that inner queue, letting several threads share one queue.
 */
using System.Collections.Generic;
using System.Threading;

namespace ZalteRen
{
   /// <summary>
   /// Mini class to facilitate thread safe queue operations.
   /// </summary>
   internal class SafeQueue<T>
   {
      public void Enqueue(T qValue)
      {
         Monitor.Enter(m_inputQueue);
         try
         {
            m_inputQueue.Enqueue(qValue);
         }
         finally
         {
            Monitor.Exit(m_inputQueue);
         }
      }

      public T Dequeue()
      {
         // An empty queue makes Dequeue throw InvalidOperationException; the finally block still
         // releases the lock.
         Monitor.Enter(m_inputQueue);
         try
         {
            return m_inputQueue.Dequeue();
         }
         finally
         {
            Monitor.Exit(m_inputQueue);
         }
      }

      public int Count
      {
         get
         {
            int nCount = 0;
            Monitor.Enter(m_inputQueue);
            try
            {
               nCount = m_inputQueue.Count;

            }
            finally
            {
               Monitor.Exit(m_inputQueue);
            }
            return nCount;
         }
      }

      /// <summary>
      /// Also serves as the lock object for all three members.
      /// </summary>
      private Queue<T> m_inputQueue = new Queue<T>();
   }
}
