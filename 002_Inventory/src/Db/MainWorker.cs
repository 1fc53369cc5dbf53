namespace Inventory.Db
{
    /// <summary>
    /// Joins the tag store and the database worker: scanned tags go into the store and new
    /// identifiers are queued for lookup.
    /// </summary>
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
            TagInfo a= Tagstore.AddSn(tag.Sn);
            if (tag.IsDmUsed)
                a = Tagstore.SetDM(tag.Sn,tag.Dm);
            // A lookup is queued only while the tag still has its placeholder name and has an
            // identifier; an empty Id never reaches the server.
            if (!string.IsNullOrEmpty(a.Id) && a.Name == "Загрузка данных о книге...")
            {
                Tagstore.OnUpdated(a);
                DbWorker.DbCommands.Push(new DbCommand { Tag = a });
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
