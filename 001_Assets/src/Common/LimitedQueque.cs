/*
 * Keeps only the most recent items, up to a fixed size, and prints them oldest first, one per
 * line, skipping nulls.
 */
using System.Collections.Generic;
using System.Text;

namespace Common
{

    public class LimitedQueque<T>
    {
        int _size = 0;
        Queue<T> queque;

        public LimitedQueque(int size)
        {
            _size = size;
            // A size of zero or less leaves the queue null, so Enqueue ignores every item and
            // ToString returns null.
            if (_size > 0)
            {
                queque = new Queue<T>(_size);
            }
        }

        public void Enqueue(T item)
        {
            if (queque == null)
            {
                return;
            }

            // With size 3 holding a, b and c, enqueuing d first drops a.
            while (queque.Count >= _size)
            {
                queque.Dequeue();
            }
            queque.Enqueue(item);
        }

        public override string ToString()
        {
            if (queque == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            
            foreach (var item in queque)
            {
                if (item != null)
                {
                    sb.AppendLine(item.ToString());
                }
            }

            return sb.ToString();
        }
    }

}
