using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Security;

namespace QuaveTix
{

	/// <summary>
	/// Queue object for all input requests <see cref="WorkItem"/> in 
	/// thread safe manner.
	/// </summary>    
	internal class SafeQueue<T>
	{
		System.Collections.Generic.Queue<T> m_inputQueue = new System.Collections.Generic.Queue<T>();

		// ensure that consumer doesnt receive null, and prevent busy loop
		// consume all requests until queue become empty then block
		ManualResetEvent _hasItems = new ManualResetEvent(false);

		/// <summary>
		/// Enqueue the request <see cref="WorkItem"/> in thread safe manner.
		/// This function is thready safe as it is utilizing lock on input<see cref="WorkItem"/> object.
		/// </summary>
		/// <param name="qValue"> <see cref="WorkItem"/> object to be added to queue.</param>
		public void Enqueue(T qValue)
		{
			// Every member locks on this same queue instance, so all access is serialized.
			lock (m_inputQueue)
			{
				m_inputQueue.Enqueue(qValue);
				_hasItems.Set();
			}
		}

		/// <summary>
		/// Clear all request <see cref="WorkItem"/> in 
		/// thread safe manner.
		/// This function is thready safe as it is utilizing lock on input<see cref="WorkItem"/> object.
		/// </summary>
		public void Clear()
		{
			// If another thread holds the lock, this returns without clearing anything. _hasItems
			// stays set, so the next Dequeue returns default(T) at once.
			if (Monitor.TryEnter(m_inputQueue))
			{
				try
				{
					m_inputQueue.Clear();
				}
				finally
				{
					Monitor.Exit(m_inputQueue);
				}
			}
		}

		/// <summary>
		/// Dequeue all request <see cref="WorkItem"/> in 
		/// thread safe manner.
		/// This function is thready safe as it is utilizing lock on input<see cref="WorkItem"/> object.
		/// </summary>
		public T Dequeue(int timeOut)
		{
			// On timeout this returns default(T), the same as a dequeued default element.
			T wobj = default(T);

			//if no item in queue then block this method until item is available
			if (_hasItems.WaitOne(timeOut) == false)
				return wobj;
			// Another consumer may have emptied the queue between the wait and the lock, so Count
			// is checked again here.
			lock (m_inputQueue)
			{

				//deque item from queue and return
				if (m_inputQueue.Count > 0)
					wobj = m_inputQueue.Dequeue();
				//set flag to false i.e. no item available in input queue
				if (m_inputQueue.Count == 0)
					_hasItems.Reset();
			}

			return wobj;
		}

		/// <summary>
		/// Remove all request <see cref="WorkItem"/> items that match the given value
		/// thread safe manner.
		/// This function is thready safe as it is utilizing lock on input<see cref="WorkItem"/> object.
		/// </summary>
		public int Remove(T qValue)
		{
			int cnt = 0;

			lock (m_inputQueue)
			{

				int iQueueCnt = m_inputQueue.Count;
				// This makes one full rotation: each of the original Count items is dequeued once
				// and non-matches are re-enqueued, so survivors keep their order. For example,
				// [a,b,a] with Remove(a) returns 2 and leaves [b].
				for (int i = iQueueCnt; i > 0; i--)
				{
					T temp = m_inputQueue.Dequeue();
					// Equals is called on each element, so no element may be null.
					if (!temp.Equals(qValue))
					{
						m_inputQueue.Enqueue(temp);
					}
					else
					{
						cnt++;
					}
				}
			}

			return cnt;
		}

		/// <summary>
		/// Prints all request <see cref="WorkItem"/> in 
		/// thread safe manner.
		/// This function is thready safe as it is utilizing lock on input<see cref="WorkItem"/> object.
		/// </summary>
		public string PrintAllElements()
		{
			StringBuilder result = new StringBuilder();
			lock (m_inputQueue)
			{
				foreach (T temp in m_inputQueue)
				{
					result.AppendLine(temp.ToString());
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Get value from queue.
		/// </summary>
		public T[] GetValues(int timeOut)
		{
			T[] result = null;
			// This returns null on timeout, otherwise every item in FIFO order, and leaves the
			// queue empty.
			if (_hasItems.WaitOne(timeOut) == false)
				return result;
			lock (m_inputQueue)
			{
				result = new T[m_inputQueue.Count];
				m_inputQueue.CopyTo(result, 0);
				m_inputQueue.Clear();
				_hasItems.Reset();

			}

			return result;
		}
	}
}
