/*
 * Decodes the hex text read from a tag's memory into a Dm according to App.Config.DmMode, checking
 * a CRC-16 in the full layout. It also builds the Dm to write back, replacing the fields the
 * configuration selects. Short input, a parse failure or an unhandled mode gives null instead of
 * an exception. RfidWorker calls DMParse on each memory read and SetValuesToWrite before queuing a
 * write, and LanrovoReader uses Crc16DMHexGet for the CRC it writes.
 */
using System;
using System.Globalization;
using System.Text;

namespace Inventory.Db.ThreadWorker
{
    public static class DmWork
    {
        public static Dm DMParse(string dmData)
        {
            try
            {
                // At least 24 hex chars (12 bytes) are required for every mode. That is exactly
                // what ShortDm needs, since it reads up to char 23.
                if (string.IsNullOrEmpty(dmData) || dmData.Length < 24) return null;
                switch (App.Config.DmMode)
                {
                    case DmMode.FullDm:
                        // FullDm layout in hex chars: 0-1 usage byte, 2-3 complect count, 4-5
                        // complect number, 6-37 a 16-byte id, 38-41 the stored CRC, 42-45 country,
                        // and 46 to the end the last field. The CRC covers chars 0-67 without
                        // itself, which is 32 bytes. Input shorter than 68 chars throws here and
                        // ends in null.
                        var dataWithoutCrc = dmData.Substring(0, 68).Remove(38, 4);
                        var tagCrc = dmData.Substring(38, 4);
                        var calculatedCrc = Crc16DMHexGet(HexToString(dataWithoutCrc));
                        // Case is ignored because the reader gives upper-case hex, while
                        // Crc16DMHexGet gives lower-case.
                        if (string.Compare(tagCrc, calculatedCrc, true) != 0) return null;
                        var firstByte = HexToString(dmData.Substring(0, 2));
                        // The upper nibble of the first byte is the usage type: a first byte of
                        // 0x11 gives 1, which is Book. The low nibble is ignored.
                        var typeUsage = Convert.ToByte(firstByte[0]) >> 4;
                        var complectCount = int.Parse(dmData.Substring(2, 2), NumberStyles.HexNumber);
                        var complectNo = int.Parse(dmData.Substring(4, 2), NumberStyles.HexNumber);
                        // NUL padding is removed before spaces, so an id padded with spaces and
                        // then NULs comes out without either.
                        var id = HexToString(dmData.Substring(6, 32)).TrimEnd('\0').TrimEnd(' ');
                        var country = HexToString(dmData.Substring(42, 4));
                        var isil = HexToString(dmData.Substring(46, dmData.Length - 46)).TrimEnd('\0').TrimEnd(' ');
                        return new Dm() { Id = id, TypeUsage = (TypeUsage)typeUsage, Country = country, Isil = isil, ComplectCount = complectCount, ComplectNo = complectNo };
                    case DmMode.ShortDm:
                        // In ShortDm the third hex char must be '1' for the tag to count as
                        // carrying data. The id is the 8 bytes at chars 8-23.
                        var isDmUsed = dmData[2] == '1';
                        if (!isDmUsed) return null;
                        var shortId = HexToString(dmData.Substring(8, 16)).TrimEnd('\0').TrimEnd(' ');
                        if (string.IsNullOrEmpty(shortId)) return null;
                        return new Dm() { Id = shortId, TypeUsage = TypeUsage.Book };
                    case DmMode.SpecDm:
                        // An odd-length or non-hex string becomes an empty array before it is
                        // passed on.
                        var dmBytes = GetBytesByHexString(dmData);
                        var specId = SpecDmMode.GetBookId(dmBytes);
                        if (string.IsNullOrEmpty(specId)) return null;
                        return new Dm() { Id = specId, TypeUsage = TypeUsage.Book };
                    default:
                        return null;
                }
            }
            catch
            {
                return null;
            }
        }
        private static byte[] GetBytesByHexString(string val)
        {
            if (string.IsNullOrEmpty(val) || val.Length % 2 != 0) return new byte[0];
            try
            {
                var length = val.Length / 2;
                var result = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    result[i] = Convert.ToByte(val.Substring(i * 2, 2), 16);
                }
                return result;
            }
            catch
            {
                return new byte[0];
            }
        }
        private static string HexToString(string hex)
        {
            var result = "";
            // Each pair of hex digits becomes one char with that code, from 0 to 255, so the
            // result holds one char per byte. An odd trailing digit is ignored, and non-hex text
            // throws, which DMParse catches.
            for (int i = 0; i <= hex.Length / 2 - 1; i++)
            {
                var hexByte = hex.Substring(i * 2, 2);
                var symbol = Convert.ToChar(Convert.ToInt32(hexByte, 16));
                result += symbol.ToString();
            }
            return result;
        }
        private static int Crc16Get(string aBuff, int aPoly, int aInit)
        {
            int crc = aInit;
            // Each char stands for one byte of the tag, so ISO-8859-1 gives those bytes back as
            // they are, one per char.
            var bytes = Encoding.GetEncoding(28591).GetBytes(aBuff);
            // Each byte is XORed into the high half of the 16-bit register and then shifted out
            // over eight steps. The polynomial is folded in whenever bit 15 is set before a shift.
            for (int i = 0; i < aBuff.Length; i++)
            {
                crc ^= bytes[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x8000) != 0) crc = (crc << 1) ^ aPoly;
                    else crc <<= 1;
                }
            }
            // Bits above 16 are never cleared inside the loop. They cannot affect the lower 16
            // bits, and this mask drops them.
            return crc & 0xFFFF;
        }
        public static string Crc16DMHexGet(string data)
        {
            int poly = 0x1021;
            int init = 0xFFFF;
            var crc = Convert.ToString(Crc16Get(data, poly, init), 16).PadLeft(4, '0');
            // The four hex digits come back with the two bytes swapped, low byte first. A CRC of
            // 0x1A2B gives "2b1a", and 0x00AB gives "ab00" thanks to the padding.
            return crc.Substring(2, 2) + crc.Substring(0, 2);
        }
        public static Dm SetValuesToWrite(Dm dm)
        {
            if (dm == null) return null;
            // A new object is built so the decoded value stays untouched for the comparison in
            // ParseTagData, which queues a write only when Equals reports a difference.
            var result = new Dm() { ComplectCount = dm.ComplectCount, ComplectNo = dm.ComplectNo, Id = dm.Id };
            result.TypeUsage = App.Config.DmToWrite.ChangeTypeUsage ? App.Config.DmToWrite.TypeUsage : dm.TypeUsage;
            result.Country = App.Config.DmToWrite.ChangeCountry ? App.Config.DmToWrite.Country : dm.Country;
            result.Isil = App.Config.DmToWrite.ChangeIsil ? App.Config.DmToWrite.Isil : dm.Isil;
            return result;
        }
    }
}
