/*
 * The reader operations RfidWorker relies on: open and close, list tag serials, and per-serial Eas
 * and data-block access.
 */
using System.Collections.Generic;

namespace Inventory.Db.ThreadWorker
{
    public interface IReader
    {
        bool OpenReader();
        bool IsReaderOpen { get; }
        void CloseReader();
        List<string> GetTags();
        bool? GetEas(string sn);
        bool SetEas(string sn);
        string ReadDmMemory(string sn, byte blockCount);
        bool WriteDmData(string sn, Dm dm);
    }
}
