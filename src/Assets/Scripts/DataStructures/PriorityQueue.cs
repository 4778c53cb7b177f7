/*
 * Keeps elements ordered by priority, lowest first, by mapping each priority in a SortedDictionary
 * to a FIFO Queue, so elements that share a priority come out in the order they were added.
 * Enqueue creates a priority's queue on demand, and DequeueMin and Remove delete a queue as soon
 * as it empties, so every stored queue holds at least one element; the minimum readers and the
 * Enumerator depend on that. Count is tracked separately by those same three methods. Contains,
 * Remove and UpdatePriority scan all queues linearly.
 */
namespace System.Collections.Generic
{
    [Serializable]
    public class PriorityQueue<TPriority, TElement> : IEnumerable<KeyValuePair<TPriority, TElement>>, ICollection
    {

        /// <summary>
        /// Priority to the elements at that priority; key order is dequeue order, and no entry is
        /// left holding an empty queue.
        /// </summary>
        SortedDictionary<TPriority, Queue<TElement>> data = new SortedDictionary<TPriority, Queue<TElement>>();

        public int Count { get; private set; } = 0;

        public bool IsEmpty
        {
            get
            {
                return Count <= 0;
            }
        }

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public void Enqueue(TPriority priority, TElement element)
        {
            Queue<TElement> queueAtPriority;
            // Reusing an existing queue keeps FIFO order within a priority: enqueuing (2,a),
            // (1,b), (2,c) dequeues b, then a, then c.
            if (!data.TryGetValue(priority, out queueAtPriority))
            {
                queueAtPriority = new Queue<TElement>();
                data.Add(priority, queueAtPriority);
            }

            queueAtPriority.Enqueue(element);
            Count++;
        }

        public TElement DequeueMin()
        {
            // The dictionary is empty exactly when no element is stored, because emptied queues
            // are always removed.
            if (data.Count <= 0)
            {
                throw new InvalidOperationException("Attempted to dequeue from an empty Priority Queue! Check IsEmpty property first.");
            }

            // SortedDictionary enumerates keys in ascending order under its comparer, so the first
            // entry is the lowest priority.
            var firstEnum = data.GetEnumerator();
            firstEnum.MoveNext();

            var queueAtFirstPriority = firstEnum.Current;
            var requestedValue = queueAtFirstPriority.Value.Dequeue();

            //If the dequeue caused the queue at this priority to be empty, lets remove it
            if (queueAtFirstPriority.Value.Count <= 0)
            {
                // Removing the emptied queue keeps the first key pointing at a real element for
                // the next DequeueMin or PeekMin.
                data.Remove(queueAtFirstPriority.Key);
            }

            Count--;
            return requestedValue;
        }

        /// <summary>
        /// Moves the element to the back of the queue at the new priority, even when the priority
        /// is unchanged; an absent element is ignored, not added.
        /// </summary>
        public void UpdatePriority(TPriority priority, TElement element)
        {
            if (!Contains(element)) { return; }

            Remove(element);
            Enqueue(priority, element);
        }

        /// <summary>
        /// Returns false without changes when the element is absent; with duplicates, one
        /// occurrence is removed per call.
        /// </summary>
        public bool Remove(TElement element)
        {
            if (!Contains(element)) { return false; }

            Queue<TElement> queueHoldingElement = null;
            TPriority oldPriority = default(TPriority);

            // Priorities are scanned in ascending order, so the lowest priority whose queue
            // contains the element is the one edited.
            foreach (var kvp in data)
            {
                //Since we already know that this queue contains our request, find it and store it and its priority
                if (kvp.Value.Contains(element))
                {
                    queueHoldingElement = kvp.Value;
                    oldPriority = kvp.Key;
                    break;
                }
            }

            // Queue has no removal by value, so it is drained and the survivors are re-enqueued
            // into a new queue, keeping their order.
            Queue<TElement> updatedQueue = new Queue<TElement>();
            bool removedElement = false;

            while (queueHoldingElement.Count > 0)
            {
                var requestedValue = queueHoldingElement.Dequeue();


                // Once removedElement is set, later equal elements are kept, so a queue of a, x, a
                // without the first a becomes x, a.
                if (removedElement || !EqualityComparer<TElement>.Default.Equals(requestedValue, element))
                {
                    //When we find an element that should still be inside this queue, store it in a temporary queue
                    updatedQueue.Enqueue(requestedValue);
                }
                else
                {
                    removedElement = true;
                }
            }

            //Overrite the original queue with our new queue that takes out the element from our request
            data[oldPriority] = updatedQueue;

            //If the updatedQueue is empty after we remove the element... Remove this priority key from the data
            if (updatedQueue.Count == 0)
            {
                data.Remove(oldPriority);
            }

            Count--;
            return true;

        }

        /// <summary>
        /// Returns the oldest element at the lowest priority without removing it; an empty queue
        /// throws as DequeueMin does.
        /// </summary>
        public TElement PeekMin()
        {
            if (data.Count <= 0)
            {
                throw new InvalidOperationException("Attempted to dequeue from an empty Priority Queue! Check IsEmpty property first.");
            }

            var firstEnum = data.GetEnumerator();
            firstEnum.MoveNext();

            var queueAtFirstPriority = firstEnum.Current;
            var requestedValue = queueAtFirstPriority.Value.Peek();

            return requestedValue;
        }

        public TPriority GetMinPriority()
        {
            if (data.Count <= 0)
            {
                throw new InvalidOperationException("Attempted to dequeue from an empty Priority Queue! Check IsEmpty property first.");
            }

            var firstEnum = data.GetEnumerator();
            firstEnum.MoveNext();

            var queueAtFirstPriority = firstEnum.Current;
            var requestedValue = queueAtFirstPriority.Key;
            return requestedValue;
        }



        /// <summary>
        /// Linear in the number of stored elements: each priority's queue is asked in turn until
        /// one matches.
        /// </summary>
        public bool Contains(TElement elementToTest)
        {
            foreach (var kvp in data)
            {
                if (kvp.Value.Contains(elementToTest))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Contains(TPriority priorityToTest, TElement elementToTest)
        {
            if (!data.ContainsKey(priorityToTest))
            {
                return false;
            }

            return data[priorityToTest].Contains(elementToTest);
        }

        /// <summary>
        /// Copies only the elements, not their priorities, in enumeration order from index onward;
        /// for Count 3 and index 2 the array needs length 5 or more.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }

            if (index < 0)
            {
                throw new IndexOutOfRangeException();
            }

            if (array.Length < Count + index)
            {
                throw new ArgumentException("Array is too small to hold collection at provided index");
            }

            foreach (var maptingPair in this)
            {
                array.SetValue(maptingPair.Value, index);
                index++;
            }
        }

        /// <summary>
        /// The struct is boxed and reads the live dictionary and queues, so changing this priority
        /// queue mid-enumeration makes the underlying SortedDictionary or Queue enumerator throw.
        /// </summary>
        public IEnumerator<KeyValuePair<TPriority, TElement>> GetEnumerator()
        {
            return new Enumerator(data);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Walks priorities in ascending order with dictionaryEnum and the current priority's
        /// elements with currentQueueEnum, yielding each element paired with its priority.
        /// </summary>
        public struct Enumerator : IEnumerator<KeyValuePair<TPriority, TElement>>
        {
            KeyValuePair<TPriority, TElement> current;
            SortedDictionary<TPriority, Queue<TElement>> dictionary;
            IEnumerator<KeyValuePair<TPriority, Queue<TElement>>> dictionaryEnum;
            IEnumerator<TElement> currentQueueEnum;

            public KeyValuePair<TPriority, TElement> Current { get => current; private set => current = value; }
            object IEnumerator.Current => Current;

            /// <summary>
            /// Positions on the first priority up front; a null currentQueueEnum marks an empty
            /// collection so MoveNext returns false at once.
            /// </summary>
            public Enumerator(SortedDictionary<TPriority, Queue<TElement>> data)
            {
                current = new KeyValuePair<TPriority, TElement>();
                this.dictionary = data;
                dictionaryEnum = dictionary.GetEnumerator();
                if (dictionaryEnum.MoveNext())
                {
                    currentQueueEnum = dictionaryEnum.Current.Value.GetEnumerator();
                }
                else
                {
                    currentQueueEnum = null;
                }
            }

            public bool MoveNext()
            {
                if (currentQueueEnum == null)
                {
                    return false;
                }

                // When the current queue is exhausted, step to the next priority and take its
                // first element, which exists because no stored queue is empty.
                if (!currentQueueEnum.MoveNext())
                {
                    if (!dictionaryEnum.MoveNext())
                    {
                        return false;
                    }
                    currentQueueEnum = dictionaryEnum.Current.Value.GetEnumerator();
                    currentQueueEnum.MoveNext();
                }

                Current = new KeyValuePair<TPriority, TElement>(dictionaryEnum.Current.Key, currentQueueEnum.Current);
                return true;
            }



            public void Reset()
            {
                dictionaryEnum = dictionary.GetEnumerator();
                if (dictionaryEnum.MoveNext())
                {
                    currentQueueEnum = dictionaryEnum.Current.Value.GetEnumerator();
                }
                else
                {
                    currentQueueEnum = null;
                }
            }

            public void Dispose()
            { }
        }
    }
}
