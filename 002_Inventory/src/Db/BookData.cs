/*
 * A plain record of one document's lookup result. IsBookStr and IsExistStr give its two flags as
 * fixed display strings.
 */
namespace Inventory.Db
{

    public class BookData
    {
        public bool IsBook { get; set; }
        public string IsBookStr
        {
            get { return IsBook ? "да" : "нет"; }
        }
        public string BookId { get; set; }
        public bool IsExist { get; set; }
        public string IsExistStr
        {
            get { return IsExist ? "да" : "нет"; }
        }
        public string ELsState { get; set; }
        public string Name { get; set; }
        public string Place { get; set; }
    }
}
