/*
 * Opens the reader on a background thread when it is not already open and reports the outcome as a
 * bool to the callback given at construction. Each Run call starts a new BackgroundWorker. DoWork
 * calls OpenReader only when the reader is closed and turns any exception into false.
 * RunWorkerCompleted passes that result to the callback while holding the same lock that Run
 * takes.
 */
using System.ComponentModel;

namespace Inventory
{
    internal class BWIsReaderOpen
    {
        IsReaderOpenCallback _isReaderOpenCallback;

        private object locker = new object();

        public BWIsReaderOpen(IsReaderOpenCallback callback)
        {
            _isReaderOpenCallback = callback;
        }

        public void Run()
        {
            lock (locker)
            {
                var worker = new BackgroundWorker();
                
                worker.DoWork += worker_DoWork;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                
                worker.RunWorkerAsync();
            }
        }


        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (locker)
            {
                _isReaderOpenCallback((bool) e.Result);
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // An already open reader counts as success without another OpenReader call.
                if (!App.Reader.IsReaderOpen)
                    e.Result = App.Reader.OpenReader();
                else
                    e.Result = true;
            }
            catch
            {
                // Catching everything means the callback always gets a result instead of the
                // worker ending with an error.
                e.Result = false;
            }
        }
    }
}
