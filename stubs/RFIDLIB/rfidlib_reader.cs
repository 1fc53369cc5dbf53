// Stand-in for the reader part of the vendor's RFIDLIB .NET wrapper, over the text-file field of
// Field.cs. Results are 0 for success.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RFIDLIB
{
    public static class rfidlib_reader
    {
        public static int RDR_LoadReaderDrivers(string folder)
        {
            return Directory.Exists(folder) ? Field.Ok : Field.Failed;
        }

        /// <summary>
        /// Fails when there is no field file; the connection string is not used further.
        /// </summary>
        public static int RDR_Open(string connectionString, ref UIntPtr hreader)
        {
            lock (Field.Sync)
            {
                if (string.IsNullOrEmpty(connectionString) || !File.Exists(Field.Path)) return Field.Failed;
                hreader = Field.NewHandle();
                Field.Readers[hreader] = new Field.Reader();
                return Field.Ok;
            }
        }

        public static int RDR_Close(UIntPtr hreader)
        {
            lock (Field.Sync)
            {
                Field.Reader reader;
                if (!Field.Readers.TryGetValue(hreader, out reader)) return Field.Failed;
                Field.SetReports(reader, new string[0]);
                Field.Readers.Remove(hreader);
                foreach (var tag in Field.Tags.Where(t => t.Value.Key == hreader).ToList()) Field.Tags.Remove(tag.Key);
                return Field.Ok;
            }
        }

        /// <summary>
        /// Answers while the reader is open and its field is there; the block is left as it is.
        /// </summary>
        public static int RDR_ConfigBlockRead(UIntPtr hreader, ushort blockNo, byte[] buffer, uint bufferLength)
        {
            lock (Field.Sync)
            {
                return Field.Readers.ContainsKey(hreader) && File.Exists(Field.Path) ? Field.Ok : Field.Failed;
            }
        }

        public static UIntPtr RDR_CreateInvenParamSpecList()
        {
            lock (Field.Sync)
            {
                var node = Field.NewHandle();
                Field.Nodes.Add(node);
                return node;
            }
        }

        public static int DNODE_Destroy(UIntPtr node)
        {
            lock (Field.Sync) return Field.Nodes.Remove(node) ? Field.Ok : Field.Failed;
        }

        /// <summary>
        /// Reports the UIDs in the field now, and adds the new ones to the reader's journal.
        /// </summary>
        public static int RDR_TagInventory(UIntPtr hreader, byte aiType, byte antennaCount, byte[] antennas, UIntPtr invenParamSpecList)
        {
            lock (Field.Sync)
            {
                Field.Reader reader;
                if (!Field.Readers.TryGetValue(hreader, out reader)) return Field.Failed;
                var uids = Field.Uids();
                if (uids == null) return Field.Failed;
                Field.SetReports(reader, uids);
                reader.Journal.AddRange(uids.Where(u => !reader.Journal.Contains(u)).Distinct().ToList());
                return Field.Ok;
            }
        }

        /// <summary>
        /// Puts every UID the reader has reported since it was opened into its reports.
        /// </summary>
        public static int RDR_BuffMode_FetchRecords(UIntPtr hreader, byte flags)
        {
            lock (Field.Sync)
            {
                Field.Reader reader;
                if (!Field.Readers.TryGetValue(hreader, out reader)) return Field.Failed;
                Field.SetReports(reader, reader.Journal.ToList());
                return Field.Ok;
            }
        }

        public static uint RDR_GetTagDataReportCount(UIntPtr hreader)
        {
            lock (Field.Sync)
            {
                Field.Reader reader;
                return Field.Readers.TryGetValue(hreader, out reader) ? (uint)reader.Reports.Count : 0;
            }
        }

        /// <summary>
        /// seek 1 gives the first report, 2 the next one; zero when there are no more.
        /// </summary>
        public static UIntPtr RDR_GetTagDataReport(UIntPtr hreader, byte seek)
        {
            lock (Field.Sync)
            {
                Field.Reader reader;
                if (!Field.Readers.TryGetValue(hreader, out reader)) return UIntPtr.Zero;
                if (seek == 1) reader.Next = 0;
                return reader.Next < reader.Reports.Count ? reader.Reports[reader.Next++] : UIntPtr.Zero;
            }
        }

        public static int RDR_TagDisconnect(UIntPtr hreader, UIntPtr htag)
        {
            lock (Field.Sync)
            {
                KeyValuePair<UIntPtr, string> connection;
                if (!Field.Tags.TryGetValue(htag, out connection) || connection.Key != hreader) return Field.Failed;
                Field.Tags.Remove(htag);
                return Field.Ok;
            }
        }
    }
}
