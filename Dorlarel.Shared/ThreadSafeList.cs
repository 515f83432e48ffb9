/*
 * List wrapper in which each member takes the private m_lock, so single calls never interleave. A
 * sequence such as Count followed by TryGet can still see other threads' changes between the
 * calls. The class itself never takes OverallLock; it is public so callers can hold one lock
 * across several calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorlarel.Shared
{
    public sealed class ThreadSafeList<T>
    {
		public object OverallLock = new object();

        private List<T> m_list = new List<T>();
        private object m_lock = new Object();

		
		public void Clear()
		{
			lock (m_lock)
			{
				m_list.Clear();
			}
		}

        public void Add(T value)
        {
            lock (m_lock)
            {
                m_list.Add(value);
            }
        }

        public bool TryRemove(T value)
        {
            bool removed = false;
            lock (m_lock)
            {
                removed = m_list.Remove(value);
            }
            return removed;
        }

        /// <summary>
        /// An index at or past Count returns false and sets value to default(T).
        /// </summary>
        public Boolean TryGet(int index, out T value)
        {
            Boolean result = false;

            lock (m_lock)
            {
                if (index < m_list.Count)
                {
                    value = m_list[index];
                    result = true;
                }
                else
                {
                    value = default(T);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the match only when exactly one element satisfies condition; none or several
        /// give default(T).
        /// </summary>
        public T FindExact(Func<T, Boolean> condition)
        {
            lock (m_lock)
            {
                var matches = m_list.Where(condition);

                if (matches.Count() == 1)
                {
                    return matches.FirstOrDefault();
                }
                else
                {
                    return default(T);
                }
            }
        }

        /// <summary>
        /// Returns a new List copied under the lock, so callers can enumerate it while other
        /// threads change this list.
        /// </summary>
        public List<T> ToArray()
        {
            lock (m_lock)
            {
                var tmp = new List<T>();

                foreach (var obj in m_list)
                {
                    tmp.Add(obj);
                }

                return tmp;
            }
        }

        public int Count()
        {
            lock (m_lock)
            {
                return m_list.Count;
            }
        }
    }
}
