using System;
using System.Collections.Generic;

namespace SPBGCS
{
    /// <summary>
    /// First-in first-out queue of items waiting for a worker, which can also be searched.
    /// Dequeue on an empty queue gives default(T), which the callers check for.
    /// </summary>
    public class WaitingQueue<T>
    {
        private readonly List<T> m_items = new List<T>();

        public int Count
        {
            get
            {
                lock (m_items)
                {
                    return m_items.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (m_items)
            {
                m_items.Add(item);
            }
        }

        public T Dequeue()
        {
            lock (m_items)
            {
                if (m_items.Count == 0)
                {
                    return default(T);
                }
                T item = m_items[0];
                m_items.RemoveAt(0);
                return item;
            }
        }

        public T Find(Predicate<T> match)
        {
            lock (m_items)
            {
                return m_items.Find(match);
            }
        }
    }
}
