/*
 * Runs book lookups for scanned tags on one background thread. Producers push DbCommand items into
 * DbCommands. The thread connects once, then takes each command, skips tags that no longer show
 * the loading placeholder, asks the database for the book and writes its name and place back
 * through TagStore.SetInfo. IsError and prevStatus follow the connection state so that
 * StatusChanged fires only when it changes. Stop disconnects, aborts the thread and empties both
 * the store and the queue.
 */
using System.Threading;

namespace Inventory.Db
{
    public class DBWorker
    {
        public delegate void CompleteEventHandler();
        public delegate void StatusChangedEventHandler(bool status);
        public delegate void GetBookInfoEventHandler(TagInfo el);

        private readonly IDataBase db;
        private readonly TagStore store;
        private Thread dbThread;

        public event StatusChangedEventHandler StatusChanged;
        public event CompleteEventHandler Complete;
        public event GetBookInfoEventHandler GetBookInfo;

        public bool IsDbOpened
        {
            get
            {
                return db.IsConnected;
            }
        }

        private void OnStatusChanged(bool val)
        {
            if (StatusChanged != null) StatusChanged(val);
        }

        private void OnComplete()
        {
            if (Complete != null) Complete();
        }

        private void OnGetBookInfo(TagInfo el)
        {
            if (GetBookInfo != null) GetBookInfo(el);
        }


        /// <summary>
        /// Set by Reconnect and InvalidateDB; true means the last connection attempt failed or the
        /// link was dropped.
        /// </summary>
        public bool IsError = false;
        public AsyncData.AsyncPipe<DbCommand> DbCommands = new AsyncData.AsyncPipe<DbCommand>();


        /// <summary>
        /// Last status sent through StatusChanged; it starts false, so the first successful connect
        /// raises StatusChanged(true).
        /// </summary>
        bool prevStatus = false;



        public DBWorker(TagStore store)
        {
            // Reconnect in DBWorks connects again only if this first attempt left the socket
            // unconnected.
            db = new SIP(App.Config.DbSettings.Ip, App.Config.DbSettings.Port, App.Config.DbSettings.Login, App.Config.DbSettings.Password,  App.Config.DbSettings.DbName, App.Config.DbSettings.IsUseLogin);
            db.Connect();
            this.store = store;
        }

        private bool Reconnect()
        {
            if (!IsDbOpened || IsError)
            {
                try
                {
                    IsError = !db.Connect();
                    if (IsError) InvalidateDB();
                }
                catch
                {
                    InvalidateDB();
                }
            }
            // Example: prevStatus is false and a connect succeeds, so IsError is false and
            // !IsError is true; that differs from prevStatus, so StatusChanged(true) fires once.
            if (!IsError != prevStatus)
            {
                OnStatusChanged(!IsError);
                prevStatus = !IsError;
            }
            return !IsError;
        }

        void InvalidateDB()
        {
            try
            {
                IsError = true;
                db.Disconnect();
            }
            catch { }
        }

        public DBWorker Start()
        {
            dbThread = new Thread(DBWorks) { IsBackground = true, Name = "DB" };
            dbThread.Start();
            return this;
        }

        private void GetInfo(DbCommand dbCommand)
        {
            string message = "Загрузка данных о книге...";
            // Only tags that still show the placeholder name from TagStore.AddSn are looked up, so
            // a tag that already has its info, or was removed by Clear, is skipped.
            if (!store.CheckName(message, dbCommand.Tag.Sn)) return;
            TagInfo tag = dbCommand.Tag;

            var bookData = db.GetDocInfo(dbCommand.Tag.Id);
            // A null result covers both a failed request and a book with an empty name; in both
            // cases the tag gets a fixed unknown-book name and an empty place.
            if (bookData == null)
            {
                tag.Name = "Неизвестная книга";
                tag.Place = "";
            }
            else
            {
                tag.Name = bookData.Name;
                tag.Place = bookData.Place;
            }

            dbCommand.Tag = store.SetInfo(tag);
        }



        private void DBWorks()
        {
            // The connection is attempted once when the thread starts; commands taken later do not
            // reconnect. Reconnect reports the status itself.
            Reconnect();

            foreach (var dbCommand in DbCommands.GetConsumingEnumerable())
            {
                GetInfo(dbCommand);
            }

        }

        public void Stop()
        {
            InvalidateDB();
            try
            {
                dbThread.Abort();
            }
            catch { }
            finally
            {
                store.Clear();
                DbCommands.Clear();

            }
        }

    }
}
