/*
 * Links the tag store to the database worker: AddTag records a scanned tag and queues a lookup,
 * and Start and Stop run the worker thread.
 */
namespace Inventory.Db
{
    public class MainWorker
    {
       
        public DBWorker DbWorker;
        public TagStore Tagstore;

        public MainWorker()
        {
            Tagstore = new TagStore();
            DbWorker = new DBWorker(Tagstore);
        }

        public void AddTag(TagInfo tag)
        {
            TagInfo storedTag = Tagstore.AddSn(tag.Sn);
            if (tag.IsDmUsed)
                storedTag = Tagstore.SetDM(tag.Sn,tag.Dm);
            // A lookup is queued only when the tag has an id and still has the loading placeholder
            // name, so a tag scanned again before its answer arrives is queued again. Updated lets
            // listeners show the tag right away.
            if (!string.IsNullOrEmpty(storedTag.Id) && storedTag.Name == "Загрузка данных о книге...")
            {
                Tagstore.OnUpdated(storedTag);
                DbWorker.DbCommands.Push(new DbCommand { Tag = storedTag });
            }
        }
        ~MainWorker()
        {
            
        }

        public void Start()
        {
            DbWorker.Start();
        }

        public void Stop()
        {
            DbWorker.Stop();
        }

        

       
    }
}
