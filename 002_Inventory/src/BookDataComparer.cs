/*
 * Compares BookData by Id alone; the constant hash code leaves every equality decision to Equals.
 */
using System.Collections.Generic;
namespace Inventory
{
    public class BookDataComparer : IEqualityComparer<BookData>
    {
        public bool Equals(BookData left, BookData right)
        {
            return left.Id == right.Id;
        }

        public int GetHashCode(BookData type)
        {
            return 42;
        }
    }
}
