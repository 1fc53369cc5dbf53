/*
 * Contract for a document database connection with status flags and per-document lookups, plus a
 * callback taking a string sequence.
 */
using System.Collections.Generic;

namespace Inventory.Db
{
    public interface IDataBase
    {
        bool IsConnected { get; }
        bool IsDbOk { get; }
        BookData GetDocInfo(string docID);
        string GetDocState(string docID);
        bool Disconnect();
        bool Connect();
    }
    public delegate void UserBooksHandler(IEnumerable<string> els);
}
