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
	internal class SafeIndexedDictionary<S,T>
	{
        Dictionary<S, T> m_inputDictionary = new Dictionary<S,T>();

        List<KeyValuePair<S,T>> m_inputList = new List<KeyValuePair<S,T>>();

		// ensure that consumer doesnt receive null, and prevent busy loop
		// consume all requests until queue become empty then block
		ManualResetEvent _hasItems = new ManualResetEvent(false);

		/// <summary>
		/// Enqueue the request <see cref="WorkItem"/> in thread safe manner.
		/// This function is thread safe as it is utilizing lock on input<see cref="WorkItem"/> object.
		/// </summary>
		/// <param name="qValue"> <see cref="WorkItem"/> object to be added to queue.</param>
		public void Add(S key, T qValue)
		{
			lock (m_inputDictionary)
			{

                // The list keeps insertion order for GetValueAt. Replacing an existing key keeps
                // its position, and finding it is a linear scan.
                if (!m_inputDictionary.ContainsKey(key)) m_inputList.Add(new KeyValuePair<S, T>(key, qValue));
                else m_inputList[m_inputList.FindIndex(p => EqualityComparer<S>.Default.Equals(p.Key, key))] = new KeyValuePair<S, T>(key, qValue);

				m_inputDictionary[key] = qValue;

				// This is set inside the lock, so a woken waiter sees the item once it takes the
				// lock.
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
			// is never reset here, so later waits return at once.
			if (Monitor.TryEnter(m_inputDictionary))
			{
				try
				{
					m_inputDictionary.Clear();
                    m_inputList.Clear();
				}
				finally
				{
					Monitor.Exit(m_inputDictionary);
				}
			}
		}

		/// <summary>
		/// Dequeue all request <see cref="WorkItem"/> in 
		/// thread safe manner.
		/// This function is thready safe as it is utilizing lock on input<see cref="WorkItem"/> object.
		/// </summary>
		public T GetValueAt(int timeOut, int index)
		{
			T wobj = default(T);

			//if no item in queue then block this method until item is available
			if (_hasItems.WaitOne(timeOut) == false)
				return wobj;

			lock (m_inputDictionary)
			{
                // A timeout and an index at or past Count both return default(T), so callers
                // cannot tell them apart.
                if (m_inputList.Count > index)
				{
                    wobj = m_inputList[index].Value;

                    m_inputDictionary.Remove(m_inputList[index].Key);

                    m_inputList.RemoveAt(index);
				}

				// The event is reset only when the last entry is gone, so other consumers keep
				// running until then.
				if (m_inputDictionary.Count == 0)
					_hasItems.Reset();
			}

			return wobj;
		}

		public string PrintAllElements()
		{
			StringBuilder result = new StringBuilder();
			lock (m_inputDictionary)
			{
                // This walks dictionary order, which need not match insertion order.
                foreach (T temp in m_inputDictionary.Values)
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
            // This returns null on timeout. Otherwise it drains everything, in dictionary order
            // rather than insertion order.
            if (_hasItems.WaitOne(timeOut) == false)
                return result;
            lock (m_inputDictionary)
            {
                result = new T[m_inputDictionary.Values.Count];
                m_inputDictionary.Values.CopyTo(result, 0);
                m_inputDictionary.Clear();
                m_inputList.Clear();
                _hasItems.Reset();
            }

            return result;
        }
	}
}
