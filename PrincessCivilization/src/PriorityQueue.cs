using System.Collections.Generic;

namespace PrincessCivilization
{
    /// <summary>
    /// Queue ordered by key (lowest first); equal keys come out in the order they were added.
    /// Declared here so that it wins over System.Collections.Generic.PriorityQueue.
    /// </summary>
    public class PriorityQueue<TPriority, TValue>
    {
        private List<KeyValuePair<TPriority, TValue>> items = new List<KeyValuePair<TPriority, TValue>>();
        private IComparer<TPriority> comparer = Comparer<TPriority>.Default;

        public bool IsEmpty
        {
            get { return items.Count == 0; }
        }

        public void Add(KeyValuePair<TPriority, TValue> item)
        {
            // insert after every item whose key is lower or equal
            int low = 0;
            int high = items.Count;
            // This binary search finds the first key greater than the new one. For keys [1, 2, 2,
            // 5], adding 2 ends with low = 3, so the new item goes after the existing 2s.
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (comparer.Compare(items[middle].Key, item.Key) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            items.Insert(low, item);
        }

        public KeyValuePair<TPriority, TValue> Peek()
        {
            // Peek and DequeueValue throw when the queue is empty, so check IsEmpty first.
            // RemoveAt(0) shifts every remaining item.
            return items[0];
        }

        public TValue DequeueValue()
        {
            TValue value = items[0].Value;
            items.RemoveAt(0);
            return value;
        }
    }
}
