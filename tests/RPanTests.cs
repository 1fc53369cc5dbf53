/*
 * Runs the RPan calls against a simulated reader field: a text file whose path goes in
 * RFIDLIB_FIELD, with one line per tag in range giving its serial, its EAS flag, a two-digit
 * column and the tag's memory in hex. The constructor writes a two-tag field before each test,
 * each test opens the port with IDOpenPort, and Dispose closes it and removes the file. Because
 * the reader is static, the close in Dispose is what lets the next test start from a closed port.
 * Tests rewrite the file mid-test to make tags leave or change.
 */
using System;
using System.IO;
using Lanrovo.RPan.Native;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RPan's exported calls on a field file written here. RPan keeps one static reader, so these
    /// tests stay in one class and run one after another.
    /// </summary>
    public class RPanTests : IDisposable
    {
        private const string Tagged = "E004015012345678";
        private const string Blank = "E0040150ABCDEF01";
        // A data model as LanrovoReader.WriteDmData writes it: Book, set 1 of 1, id "1234567890",
        // country "RU", ISIL "RU-0000001", CRC 5752.
        private const string Dm = "110101313233343536373839300000000000005752525552552D30303030303031000000";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random field file.
        /// </summary>
        private readonly string field = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RPanTests()
        {
            File.WriteAllLines(field, new[] { Tagged + " 0 07 " + Dm, Blank + " 1 00 " + new string('0', 72) });
            // Set after the file exists, so the reader finds the two tags as soon as a test opens
            // the port.
            Environment.SetEnvironmentVariable("RFIDLIB_FIELD", field);
        }

        public void Dispose()
        {
            RPan.IDClosePort();
            // Cleared so that a later test class does not see a field file that has already been
            // deleted.
            Environment.SetEnvironmentVariable("RFIDLIB_FIELD", null);
            File.Delete(field);
        }

        private static string Inventory()
        {
            // Seeded with a non-empty value so the asserts show that the call overwrites it, even
            // with an empty field.
            string inventory = "old";
            Assert.True(RPan.IDInventoryGet(ref inventory));
            return inventory;
        }

        [Fact]
        public void OpenByAddressAndClose()
        {
            Assert.True(RPan.IDOpenPort("127.0.0.1", 4800));
            Assert.True(RPan.IDIsPortOpened());
            Assert.True(RPan.IDClosePort());
            Assert.False(RPan.IDIsPortOpened());
        }

        [Fact]
        public void InventoryListsTagsInRange()
        {
            RPan.IDOpenPort("127.0.0.1", 4800);
            Assert.Equal(Tagged + "," + Blank, Inventory());
            // With an empty field the inventory comes back as "", not the earlier list and not
            // "old".
            File.WriteAllText(field, "");
            Assert.Equal("", Inventory());
        }

        [Fact]
        public void DataModelRead()
        {
            RPan.IDOpenPort("127.0.0.1", 4800);
            string typeUsage = "", primaryId = "";
            Assert.True(RPan.IDDMRead(Tagged, ref typeUsage, ref primaryId));
            Assert.Equal("1", typeUsage);
            Assert.Equal("1234567890", primaryId);
        }

        [Fact]
        public void DataModelWithWrongCrcIsRefused()
        {
            // Characters 38 to 41 of Dm are the CRC bytes 57 52, so this changes only the CRC, to
            // 5753, and leaves the id and the ISIL as they were.
            File.WriteAllText(field, Tagged + " 0 07 " + Dm.Substring(0, 38) + "5753" + Dm.Substring(42));
            RPan.IDOpenPort("127.0.0.1", 4800);
            string typeUsage = "", primaryId = "";
            Assert.False(RPan.IDDMRead(Tagged, ref typeUsage, ref primaryId));
        }

        [Fact]
        public void DataBlockRead()
        {
            RPan.IDOpenPort("127.0.0.1", 4800);
            string blocks = "";
            Assert.True(RPan.IDDataBlockRead(Tagged, 1, 2, ref blocks));
            // Blocks are 4 bytes, that is 8 hex characters, so block 1 starts at character 8, and
            // 2 blocks span 16 characters.
            Assert.Equal(Dm.Substring(8, 16), blocks);
            Assert.False(RPan.IDDataBlockRead("E004015000000000", 0, 1, ref blocks));
            // Dm holds 36 bytes, which is blocks 0 to 8, so a read of 2 blocks from block 8 runs
            // past the end and fails.
            Assert.False(RPan.IDDataBlockRead(Tagged, 8, 2, ref blocks));
        }

        [Fact]
        public void EasSetResetAndRead()
        {
            RPan.IDOpenPort("127.0.0.1", 4800);
            byte eas = 9;
            Assert.True(RPan.IDGetEas(Tagged, ref eas));
            Assert.Equal(0, eas);
            Assert.True(RPan.IDSetEas(Tagged, 1));
            Assert.True(RPan.IDGetEas(Tagged, ref eas));
            Assert.Equal(1, eas);
            // The change is written back to the field file, in the flag column after the serial.
            Assert.StartsWith(Tagged + " 1 ", File.ReadAllLines(field)[0]);
            // Any value other than 1 clears the flag.
            Assert.True(RPan.IDSetEas(Tagged, 2));
            Assert.True(RPan.IDGetEas(Tagged, ref eas));
            Assert.Equal(0, eas);
        }

        [Fact]
        public void JournalKeepsTagThatLeftTheField()
        {
            RPan.IDOpenPort("127.0.0.1", 4800);
            Inventory();
            File.WriteAllLines(field, new[] { Blank + " 1 00 " + new string('0', 72) });
            // After the first inventory saw both tags, only Blank remains in the field.
            Assert.Equal(Blank, Inventory());
            string journal = "";
            Assert.True(RPan.IDJournalInventoryGet(ref journal));
            // The journal still lists Tagged, which has left the field, ahead of Blank, in the
            // order the tags were first seen.
            Assert.Equal(Tagged + "," + Blank, journal);
        }

        [Fact]
        public void CallsOnClosedPortFail()
        {
            string text = "";
            byte eas = 0;
            // This relies on Dispose of the previous test having closed the static reader.
            Assert.False(RPan.IDClosePort());
            Assert.False(RPan.IDIsPortOpened());
            Assert.False(RPan.IDInventoryGet(ref text));
            Assert.False(RPan.IDJournalInventoryGet(ref text));
            Assert.False(RPan.IDDMRead(Tagged, ref text, ref text));
            Assert.False(RPan.IDDataBlockRead(Tagged, 0, 1, ref text));
            Assert.False(RPan.IDSetEas(Tagged, 1));
            Assert.False(RPan.IDGetEas(Tagged, ref eas));
        }

        [Fact]
        public void OpenWithoutReaderFails()
        {
            File.Delete(field);
            // None of these argument forms opens a port while the field file is absent.
            Assert.False(RPan.IDOpenPort("127.0.0.1", 4800));
            Assert.False(RPan.IDOpenPort("0", 0));
            Assert.False(RPan.IDOpenPort("3", 19200));
            Assert.False(RPan.IDIsPortOpened());
        }
    }
}
