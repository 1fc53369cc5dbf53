/*
 * One queued lookup: the tag whose book info DBWorker should load.
 */
namespace Inventory.Db
{
    public class DbCommand
    {
        public TagInfo Tag;
        public UserBooksHandler handler;
    }
}
