/*
 * Runs a background polling loop that lists tags through App.Reader, turns each into a TagInfo and
 * hands it to TagStore. When the configuration asks for them, two more threads drain queues of
 * pending data writes and Eas sets. The polling thread decides what to queue, and the sent sets
 * keep a tag from being queued twice until Stop. The success sets keep finished work from
 * repeating until StopInventory. Failed writes and sets are pushed back and retried, and DmWrited
 * or EasSetted fires on success.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AsyncData;

namespace Inventory.Db.ThreadWorker
{
    public class RfidWorker
    {
        public TagStore TagStore;
        public int countSns = 0;
        public event WriteDmEventHandler DmWrited;
        public event SetEasEventHandler EasSetted;
        public delegate void WriteDmEventHandler(string sn);
        public delegate void SetEasEventHandler(string sn);
        public bool IsReaderOpened
        {
            // Only the polling code sets the error flag and nothing in this class clears it, so
            // after one failed poll this stays false for the object's lifetime.
            get { return !isError; }
        }
        public Thread rfidThread;
        private bool isStarted = false;
        private bool isError = false;
        private Thread dmThread;
        private Thread easThread;
        private bool wasStopped = false;
        private AsyncPipe<KeyValuePair<string, Dm>> DmWriteCommands = new AsyncPipe<KeyValuePair<string, Dm>>();
        private AsyncPipe<string> EasSetCommands = new AsyncPipe<string>();
        private bool isFirstLaunch = true;
        /// <summary>
        /// Tags already queued for an Eas set or a data write, used only by the polling thread;
        /// Stop clears both.
        /// </summary>
        private HashSet<string> sendedEas = new HashSet<string>();
        private HashSet<string> sendedDm = new HashSet<string>();
        /// <summary>
        /// Tags whose Eas flag has been read and tags whose set has succeeded; StopInventory clears
        /// both.
        /// </summary>
        private HashSet<string> readedEasTags = new HashSet<string>();
        private HashSet<string> successedEasSettedTags = new HashSet<string>();
        // Read and written by the polling and data-writing threads; the read dates by the polling
        // and anti-theft threads.
        private ConcurrentDictionary<string, bool> successedDmWritedTags = new ConcurrentDictionary<string, bool>();
        private ConcurrentDictionary<string, DateTime> tagsWithReadDate = new ConcurrentDictionary<string, DateTime>();
        public RfidWorker()
        {
            rfidThread = new Thread(RfidWorks) { IsBackground = true };
            TagStore = new TagStore();
            // The extra threads exist only when writing or Eas checking is on. Start checks the
            // same flags before it starts them.
            if (App.Config.WriteDm)
            {
                dmThread = new Thread(DmThreadWorks) { IsBackground = true };
                DmWriteCommands = new AsyncPipe<KeyValuePair<string, Dm>>();
            }
            if (App.Config.CheckEas)
            {
                easThread = new Thread(EasThreadWorks) { IsBackground = true };
                EasSetCommands = new AsyncPipe<string>();
            }
        }
        /// <summary>
        /// In one-open and Lanrovo modes the reader is reopened after construction or after Stop.
        /// Threads are recreated each time because a Thread cannot be started twice.
        /// </summary>
        public RfidWorker Start()
        {
            // On first launch or after Stop the reader is opened once. Otherwise the condition
            // itself calls OpenReader, and a failed open is tried once more.
            if (App.Config.OneOpenMode || App.Config.IsLanrovoReader)
            {
                if (isFirstLaunch || wasStopped || !App.Reader.OpenReader())
                {
                    App.Reader.OpenReader();
                }
                wasStopped = false;
                isFirstLaunch = false;
            }
            // A second Start while running only repeats the open step above; no further threads
            // are made.
            if (isStarted == false)
            {
                isStarted = true;
                rfidThread = new Thread(RfidWorks) { IsBackground = true };
                rfidThread.Start();
                if (App.Config.WriteDm)
                {
                    dmThread = new Thread(DmThreadWorks) { IsBackground = true };
                    dmThread?.Start();
                }
                if (App.Config.CheckEas)
                {
                    easThread = new Thread(EasThreadWorks) { IsBackground = true };
                    easThread?.Start();
                }
            }
            return this;
        }
        public void StopInventory()
        {
            // Unlike Stop, this leaves the threads and the sent sets alone, so no tag is queued
            // again. Each tag's Eas flag is read anew, and with writing on, App.SnDms stops
            // short-cutting memory reads until writes are confirmed again.
            successedEasSettedTags.Clear();
            successedDmWritedTags.Clear();
            readedEasTags.Clear();
        }
        /// <summary>
        /// Clearing the sent sets lets tags be queued again after restart. The polling thread is
        /// waited for, so that a Start right after cannot leave it running beside the new one.
        /// </summary>
        public RfidWorker Stop()
        {
            isStarted = false;
            try
            {
                // Join returns once RfidWorks sees isStarted false, which can take up to one poll
                // plus one sleep. Exceptions from Join or Abort are swallowed so the reader still
                // gets closed below.
                rfidThread.Join();
                sendedDm.Clear();
                sendedEas.Clear();
                dmThread?.Abort();
                easThread?.Abort();
            }
            catch
            {
            }
            if (App.Config.OneOpenMode || App.Config.IsLanrovoReader)
            {
                wasStopped = true;
                App.Reader.CloseReader();
            }
            return this;
        }
        private void GetSns()
        {
            try
            {
                // A tag whose parse returns null is skipped. Any exception from the reader or
                // TagStore marks the worker as errored, but polling continues.
                List<string> tags = App.Reader.GetTags();
                foreach (string tag in tags)
                {
                    TagInfo tagInfo = ParseTagData(tag);
                    if (tagInfo == null) continue;
                    TagStore.OnAdd(tagInfo);
                }
            }
            catch (Exception)
            {
                isError = true;
            }
        }
        private void RfidWorks()
        {
            // The loop sleeps 500 ms between polls when Eas checking is on and 200 ms otherwise,
            // on top of the time each poll takes.
            int sleepMs = App.Config.CheckEas ? 500 : 200;
            while (isStarted == true)
            {
                try
                {
                    GetSns();
                    Thread.Sleep(sleepMs);
                }
                catch
                {
                    isError = true;
                }
            }
        }
        private TagInfo ParseTagData(string tag)
        {
            bool? eas = false;
            // Every sighting stamps the time; EasThreadWorks uses it to hold back sets for tags
            // not seen within 10 seconds.
            tagsWithReadDate[tag] = DateTime.Now;
            // The flag is read at most once per tag until StopInventory, with up to three tries,
            // and is null if all three fail. Later sightings report false, not the tag's flag.
            if (App.Config.ReadEas && !readedEasTags.Contains(tag))
            {
                bool? tmpEas = false;
                eas = null;
                for (int j = 0; j < 3; j++)
                {
                    tmpEas = App.Reader.GetEas(tag);
                    if (tmpEas != null) break;
                }
                if (tmpEas != null) eas = tmpEas;
                readedEasTags.Add(tag);
            }
            if (App.Config.CheckEas && !sendedEas.Contains(tag))
            {
                EasSetCommands.Push(tag);
                sendedEas.Add(tag);
            }
            // In Sn mode no memory is read and the serial is the whole result.
            if (App.Config.DmMode == DmMode.Sn) return new TagInfo() { Sn = tag, IsDmUsed = false, Dm = "", Eas = eas };


            // A serial already in App.SnDms skips the memory read, unless writing is on and this
            // tag's write has not been confirmed.
            if (App.SnDms.ContainsKey(tag)
                && (!App.Config.WriteDm || successedDmWritedTags.ContainsKey(tag)))
            {
                return new TagInfo() { Sn = tag, IsDmUsed = true, Dm = App.SnDms[tag], Eas = eas, DmWasChanged = true };
            }


            // ShortDm reads 3 blocks and the other modes read 9. At 4 bytes a block, that is 24 or
            // 72 hex chars, enough for what DMParse reads.
            var dmData = App.Reader.ReadDmMemory(tag, App.Config.DmMode == DmMode.ShortDm ? (byte)3 : (byte)9);
            var dm = DmWork.DMParse(dmData);
            if (dm == null)
            {
                // With CheckDm on, a tag with no readable data still appears, with an empty id;
                // otherwise it is dropped.
                if (App.Config.CheckDm) return new TagInfo() { Sn = tag, IsDmUsed = true, Dm = "", Eas = eas };
                else return null;
            }
            // This scans every value of App.SnDms on each sighting of an unknown serial.
            if (App.SnDms.Values.Contains(dm.Id) && !App.SnDms.ContainsKey(tag)) return null;//чтобы книги из чужих ЧЗ не смешивались с книгами своей ЧЗ

            var isDmSetted = true;
            // Writing is decided once per tag until Stop. A value that Equals reports as changed
            // is queued and the tag marked sent; otherwise the tag counts as written at once, so
            // the App.SnDms shortcut applies on later polls.
            if (App.Config.WriteDm && !sendedDm.Contains(tag))
            {
                var writeDm = DmWork.SetValuesToWrite(dm);
                isDmSetted = writeDm != null;
                if (writeDm != null && !dm.Equals(writeDm))
                {
                    DmWriteCommands.Push(new KeyValuePair<string, Dm>(tag, writeDm));
                    sendedDm.Add(tag);
                }
                else successedDmWritedTags[tag] = true;
            }
            // Only Book, New and Loading tags are returned; Deleted, UserCard and any other usage
            // value are dropped.
            if (!(dm.TypeUsage != TypeUsage.Book && dm.TypeUsage != TypeUsage.New) || dm.TypeUsage == TypeUsage.Loading) return new TagInfo() { Sn = tag, IsDmUsed = true, Dm = dm.Id, Eas = eas, DmWasChanged = isDmSetted };
            return null;
        }
        private bool WriteDm(string sn, Dm dm)
        {
            return App.Reader.WriteDmData(sn, dm);
        }
        private void DmThreadWorks()
        {
            foreach (var dmCommand in DmWriteCommands.GetConsumingEnumerable())
            {
                // A tag can be in the queue more than once, for instance after Stop clears the
                // sent set, so tags already written are skipped.
                if (successedDmWritedTags.ContainsKey(dmCommand.Key)) continue;
                // A failed write is pushed back to the end of the queue and retried with no limit
                // or delay, until it succeeds or the thread is aborted.
                if (WriteDm(dmCommand.Key, dmCommand.Value))
                {
                    OnDmWrited(dmCommand.Key);
                    successedDmWritedTags[dmCommand.Key] = true;
                }
                else DmWriteCommands.Push(dmCommand);
            }
        }
        private void OnDmWrited(string sn)
        {
            DmWrited?.Invoke(sn);
        }
        private void OnEasSetted(string sn)
        {
            EasSetted?.Invoke(sn);
        }
        private void EasThreadWorks()
        {
            foreach (var sn in EasSetCommands.GetConsumingEnumerable())
            {
                if (successedEasSettedTags.Contains(sn)) continue;
                // A tag not seen for over 10 seconds goes back into the queue without any reader
                // call. The entry always exists, because ParseTagData stamps the time before it
                // queues the tag and nothing removes entries.
                if ((DateTime.Now - tagsWithReadDate[sn]).TotalSeconds > 10)
                {
                    EasSetCommands.Push(sn);
                }
                else
                {
                    // A failed set is pushed back and retried, like data writes.
                    if (App.Reader.SetEas(sn))
                    {
                        OnEasSetted(sn);
                        successedEasSettedTags.Add(sn);
                    }
                    else EasSetCommands.Push(sn);
                }
            }
        }
    }
}
