/*
 * Background worker that sets the EAS flag on RFID tags. Serial numbers pushed into EasCommands
 * are consumed by one background thread, which calls the native reader library under
 * App.readerLocker so its calls do not overlap other reader access. A successful set raises
 * EasSetted on that thread; a failed one pushes the serial back into the queue, so it is retried
 * until it succeeds. Start must run before commands are pushed, because it replaces the pipe.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AsyncData;

namespace Inventory
{
    class EasSetWorker
    {
        public delegate void SetEasEventHandler(string sn);

        private Thread easThread;

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidEASSetPtr(StringBuilder uid, byte value, int readerNo = 1);

        public event SetEasEventHandler EasSetted;
        private void OnEasSetted(string sn)
        {
            EasSetted?.Invoke(sn);
        }

        public AsyncPipe<string> EasCommands = new AsyncPipe<string>();


        public EasSetWorker() { }

        public EasSetWorker Start()
        {
            easThread = new Thread(ThreadWorks) {IsBackground = true};
            // The pipe is recreated before the thread starts, so anything pushed into the previous
            // pipe is not processed.
            EasCommands = new AsyncPipe<string>();
            easThread.Start();

            return this;
        }

        public void Stop()
        {
            try
            {
                easThread?.Abort();
            }
            catch
            {
                // ignored
            }
        }

        private bool SetEas(string sn)
        {
            try
            {
                // Serialises native reader calls with the other code that locks App.readerLocker.
                lock (App.readerLocker)
                {
                    var tagSn = new StringBuilder(sn);

                    var result = RfidEASSetPtr(tagSn, 1);

                    // The native call reports success as 1; any other result, or an exception,
                    // counts as failure.
                    return result == 1;
                }
            }
            catch
            {
                return false;
            }
        }

        private void ThreadWorks()
        {
            foreach (var sn in EasCommands)
            {
                if (SetEas(sn))
                    OnEasSetted(sn);
                else EasCommands.Push(sn);
            }
        }
    }
}
