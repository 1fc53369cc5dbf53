// Stand-in for the RPAN reader behind the RFIDLIB driver: its ISO 15693 field is a text file, named
// by the environment variable RFIDLIB_FIELD (default rfidlib_field.txt in the working directory),
// one tag a line: "UID EAS AFI MEMORY" (UID 16 hex digits, EAS 0 or 1, AFI two hex digits, MEMORY
// the tag's blocks in hex, 4 bytes a block). The file is read afresh on every call, and what a call
// changes on a tag is written back to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RFIDLIB
{
    internal class FieldTag
    {
        public string Uid;
        public bool Eas;
        public byte Afi;
        public byte[] Memory;

        /// <summary>
        /// Null for a blank line, a comment (#) or a line that is not a tag.
        /// </summary>
        public static FieldTag Parse(string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3 || parts[0].StartsWith("#") || parts[0].Length != 16) return null;
            try
            {
                return new FieldTag
                {
                    Uid = parts[0].ToUpperInvariant(),
                    Eas = parts[1] == "1",
                    Afi = Convert.ToByte(parts[2], 16),
                    Memory = Field.FromHex(parts.Length > 3 ? parts[3] : "")
                };
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return Uid + " " + (Eas ? "1" : "0") + " " + Afi.ToString("X2") + " " + BitConverter.ToString(Memory).Replace("-", "");
        }
    }

    internal static class Field
    {
        public const int Ok = 0;
        public const int Failed = -1;
        public static readonly object Sync = new object();

        /// <summary>
        /// Open readers by handle, each with its current reports and its journal.
        /// </summary>
        public static readonly Dictionary<UIntPtr, Reader> Readers = new Dictionary<UIntPtr, Reader>();
        public static readonly Dictionary<UIntPtr, string> Reports = new Dictionary<UIntPtr, string>();
        /// <summary>
        /// Inventory parameter lists not yet destroyed.
        /// </summary>
        public static readonly HashSet<UIntPtr> Nodes = new HashSet<UIntPtr>();
        /// <summary>
        /// Connected tags: handle to reader handle and UID.
        /// </summary>
        public static readonly Dictionary<UIntPtr, KeyValuePair<UIntPtr, string>> Tags = new Dictionary<UIntPtr, KeyValuePair<UIntPtr, string>>();
        private static ulong lastHandle;

        public class Reader
        {
            public List<UIntPtr> Reports = new List<UIntPtr>();
            public int Next;
            public List<string> Journal = new List<string>();
        }

        public static string Path
        {
            get { return Environment.GetEnvironmentVariable("RFIDLIB_FIELD") ?? "rfidlib_field.txt"; }
        }

        public static UIntPtr NewHandle()
        {
            lock (Sync) return new UIntPtr(++lastHandle);
        }

        /// <summary>
        /// The file's lines, or null when there is no field file.
        /// </summary>
        public static string[] ReadLines()
        {
            return File.Exists(Path) ? File.ReadAllLines(Path) : null;
        }

        public static List<string> Uids()
        {
            var lines = ReadLines();
            return lines == null ? null : lines.Select(FieldTag.Parse).Where(t => t != null).Select(t => t.Uid).ToList();
        }

        public static byte[] FromHex(string hex)
        {
            if (hex.Length % 2 != 0) throw new FormatException(hex);
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>
        /// Runs the action on the connected tag while it is in the field, and writes the tag back
        /// when the action changed it. Fails for an unknown handle, a tag that has left the field,
        /// or an action that returns false.
        /// </summary>
        public static int OnTag(UIntPtr hreader, UIntPtr htag, bool changes, Func<FieldTag, bool> action)
        {
            lock (Sync)
            {
                KeyValuePair<UIntPtr, string> connection;
                if (!Tags.TryGetValue(htag, out connection) || connection.Key != hreader || !Readers.ContainsKey(hreader)) return Failed;
                var lines = ReadLines();
                if (lines == null) return Failed;
                for (int i = 0; i < lines.Length; i++)
                {
                    var tag = FieldTag.Parse(lines[i]);
                    if (tag == null || tag.Uid != connection.Value) continue;
                    if (!action(tag)) return Failed;
                    if (changes)
                    {
                        lines[i] = tag.ToString();
                        File.WriteAllLines(Path, lines);
                    }
                    return Ok;
                }
                return Failed;
            }
        }

        /// <summary>
        /// Replaces the reader's reports with one a UID, to be walked by RDR_GetTagDataReport.
        /// </summary>
        public static void SetReports(Reader reader, IEnumerable<string> uids)
        {
            foreach (var report in reader.Reports) Reports.Remove(report);
            reader.Reports.Clear();
            reader.Next = 0;
            foreach (var uid in uids)
            {
                var report = NewHandle();
                Reports[report] = uid;
                reader.Reports.Add(report);
            }
        }
    }
}
