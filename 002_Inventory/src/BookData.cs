namespace Inventory
{
    /// <summary>
    /// One line of a loaded book list: Id, name and place.
    /// </summary>
    public class BookData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Place { get; set; }
    }
}
