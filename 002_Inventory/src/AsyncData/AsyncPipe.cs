/*
 * A blocking queue that can hand its items to OnGetPushedValue from a background consumer task
 * when UseLock is on; with UseLock off, callers drain it themselves through
 * GetConsumingEnumerable. Push adds an item either directly or from a thread-pool task.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
namespace AsyncData
{
    public class AsyncPipe<T> : BlockingCollection<T>
    {
        private bool _useLock;
        public bool UseLock
        {
            get { return _useLock; }
            set
            {
                _useLock = value;
                // Each assignment of true starts one more consumer task. Items taken while
                // OnGetPushedValue is null are consumed and passed nowhere.
                if (value) StartPipeWorker();
            }
        }
        public Action<T> OnGetPushedValue { get; set; }
        public AsyncPipe(bool useLock = false)
        {
            UseLock = useLock;
        }
        public void Push(T value)
        {
            if (UseLock)
                Add(value);
            else
            {
                // Adding on a separate task lets Push return at once. Items pushed close together
                // may reach the queue in a different order from the one they were pushed in.
                Task.Factory.StartNew(() =>
                {
                    Add(value);
                });
            }
        }
        /// <summary>
        /// Takes out every item that is queued now.
        /// </summary>
        public void Clear()
        {
            T item;
            while (TryTake(out item)) { }
        }
        private void StartPipeWorker()
        {
            Task.Factory.StartNew(() =>
            {
                foreach (var item in GetConsumingEnumerable())
                {
                    OnGetPushedValue?.Invoke(item);
                }
            });
        }
    }
}
