/*
 * Background worker that writes DM data to RFID tags. Each queued pair holds a tag serial and its
 * Dm. DmWork.SetValuesToWrite gives the values to write: when it gives back the same Dm, nothing
 * is written and the item counts as done, and otherwise the fields are sent through the native
 * library under App.readerLocker. Success raises DmWrited with the serial on the worker thread.
 * Any failure, including a null result or an exception, puts the pair back in the queue for
 * another try. Start replaces the pipe, so it must run before commands are pushed.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Inventory.Db.ThreadWorker;
using AsyncData;
using System.Collections.Generic;

namespace Inventory
{
    class WriteDmWorker
    {
        public delegate void WriteDmEventHandler(string sn);

        private Thread dmThread;

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidDM15WritePtr(StringBuilder uid, StringBuilder dm, int readerNo = 1);

        public event WriteDmEventHandler DmWrited;
        private void OnDmWrited(string sn)
        {
            DmWrited?.Invoke(sn);
        }

        public AsyncPipe<KeyValuePair<string, Dm>> DmWriteCommands = new AsyncPipe<KeyValuePair<string, Dm>>();

        public WriteDmWorker() { }

        public WriteDmWorker Start()
        {
            dmThread = new Thread(ThreadWorks) { IsBackground = true };
            // Recreating the pipe here means items pushed into the previous pipe are not
            // processed.
            DmWriteCommands = new AsyncPipe<KeyValuePair<string, Dm>>();
            dmThread.Start();

            return this;
        }

        public void Stop()
        {
            try
            {
                dmThread?.Abort();
            }
            catch
            {
                // ignored
            }
        }

        private bool WriteDm(string sn, Dm dm)
        {
            try
            {
                var dmToWrite = DmWork.SetValuesToWrite(dm);
                if (dmToWrite != null)
                {
                    // When the values to write compare equal to the given Dm, the tag is treated
                    // as already written and no native call is made.
                    if (dm == dmToWrite) return true;

                    // Shares the reader lock with the EAS worker so the two native calls never
                    // overlap.
                    lock (App.readerLocker)
                    {
                        var tagSn = new StringBuilder(sn);
                        // Fields go out semicolon-separated in a fixed order: TypeUsage as an
                        // integer, ComplectNo, ComplectCount, Id, Country and Isil; for example
                        // TypeUsage 1, ComplectNo 2, ComplectCount 3 and Id 45 start the text
                        // "1;2;3;45;".
                        var writeText = new StringBuilder($"{(int)dmToWrite.TypeUsage};{dmToWrite.ComplectNo};" + $"{dmToWrite.ComplectCount};{dmToWrite.Id};{dmToWrite.Country};{dmToWrite.Isil}");

                        var result = RfidDM15WritePtr(tagSn, writeText);

                        return result == 1;
                    }
                }

                // A null result from SetValuesToWrite counts as failure, so the pair is re-queued.
                return false;
            }
            catch
            {
                return false;
            }
        }

        private void ThreadWorks()
        {
            foreach (var writeInfo in DmWriteCommands)
            {
                // Failed pairs go back to the queue and are retried until the write succeeds.
                if (WriteDm(writeInfo.Key, writeInfo.Value))
                    OnDmWrited(writeInfo.Key);
                else DmWriteCommands.Push(writeInfo);
            }
        }
    }
}
