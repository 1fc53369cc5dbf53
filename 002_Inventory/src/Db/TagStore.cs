/*
 * Holds one TagInfo per serial number in a dictionary shared by the reader side and the database
 * thread, and every access locks that dictionary. AddSn creates a tag with the loading placeholder
 * name, SetDM and SetInfo replace its fields, and CheckName lets the database thread test whether
 * a tag is still waiting for info. OnUpdated and OnAdd raise their events and swallow any
 * exception a listener throws.
 */
using System.Collections.Generic;

namespace Inventory.Db
{
    public class TagStore
    {
        public delegate void UpdateEventHandler(TagInfo el);
        public delegate void AddEventHandler(TagInfo el);

        public event UpdateEventHandler Updated;
        public event AddEventHandler Added;

        public void OnUpdated(TagInfo el)
        {
            try
            {
                if (Updated != null) Updated(el);
            }
            catch { }
            
        }

        public void OnAdd(TagInfo el)
        {
            try
            {
                if (Added != null) Added(el);
            }
            catch { }
            
        }

        private readonly Dictionary<string, TagInfo> tags = new Dictionary<string, TagInfo>();
        
        /// <summary>
        /// Returns a new list, so callers can walk it without holding the lock while tags change.
        /// </summary>
        public List<TagInfo> Clone()
        {
            lock (tags)
            {
                var lst = new List<TagInfo>();
                foreach (var tag in tags.Values) lst.Add(tag);
                return lst;
            }
        }

        public void Clear()
        {
            lock (tags) {
                tags.Clear();
                
            }
        }

        public TagInfo AddSn(string sn)
        {
            lock (tags)
            {
                if (tags.ContainsKey(sn))
                {
                    var tag = tags[sn];
                    tags[sn] = tag;
                    return tag;
                }
                tags[sn] = new TagInfo { Sn = sn, Name = "Загрузка данных о книге..." };
                return tags[sn];
            }
        }

        public TagInfo SetDM(string sn, string dm)
        {
            lock (tags)
            {
                // Throws KeyNotFoundException if sn was never added, so AddSn must run first, as
                // MainWorker.AddTag does.
                var tag = tags[sn];
                tag.Dm = dm;
                tag.IsDmUsed = true;
                tags[sn] = tag;
                return tag;
            }
        }

        public TagInfo SetInfo(TagInfo b)
        {
            lock (tags)
            {
                tags[b.Sn] = b;
                // Listeners run inside the lock, so they must not wait on another thread that
                // needs this store.
                OnUpdated(b);
                return b;
            }
        }

        public bool CheckName(string name,string sn)
        {
            bool res = false;
            lock (tags)
            {
                if(tags.ContainsKey(sn))
                {
                    var tag = tags[sn];
                    res = tag.Name == name;
                }
            }
            return res;
        }
    }
}
