/*
 * Implements IReader on a network RFID reader through the RFIDLIB native wrapper using ISO 15693
 * calls. It provides inventory of serials, per-tag connect, reading and setting the Eas flag
 * either through the tag's Afi byte or a vendor command, and reading and writing the tag's data
 * blocks. Every call that uses the reader handle runs inside App.readerLocker, so the polling,
 * writing and Eas threads take turns on it. Serials are upper-case hex built from 8-byte UIDs;
 * ConnectTag turns them back into bytes for each per-tag operation, and each operation disconnects
 * the tag before releasing the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RFIDLIB;
using System.Reflection;
using System.IO;
using Inventory.Db.ThreadWorker;

namespace Inventory.Lanrovo
{
    class LanrovoReader : IReader
    {
        private string _conStr;
        private bool _isAfi;
        private byte _afiOnValue = 0x00;
        private byte _afiOffValue = 0x00;
        private UIntPtr hreader = UIntPtr.Zero;
        public LanrovoReader(string ip, bool isAfi, byte afiOnValue = 0x00, byte afiOffValue = 0x00)
        {
            _conStr = $"RDType=RPAN;CommType=NET;RemoteIP={ip};RemotePort=4800;LocalIP=";
            _isAfi = isAfi;
            _afiOnValue = afiOnValue;
            _afiOffValue = afiOffValue;
            // Drivers are loaded from the folder of the running executable, once for each reader
            // instance.
            var assemblyFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            rfidlib_reader.RDR_LoadReaderDrivers(assemblyFolder);
        }
        public bool OpenReader()
        {
            lock (App.readerLocker)
            {
                // A zero return is treated as success here, as it is for every native call in this
                // class.
                int res = rfidlib_reader.RDR_Open(_conStr, ref hreader);
                return res == 0;
            }
        }
        public bool IsReaderOpen
        {
            get
            {
                try
                {
                    // Openness is probed by reading a 16-byte config block. A non-zero return or
                    // an exception reports the reader as closed.
                    byte[] versionInfo = new Byte[16];
                    lock (App.readerLocker)
                    {
                        return rfidlib_reader.RDR_ConfigBlockRead(hreader, 0x01, versionInfo, (uint)versionInfo.Length) == 0;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
        public void CloseReader()
        {
            // The handle is zeroed after closing, so a second close returns at once.
            if (hreader == UIntPtr.Zero)return;
            
            lock (App.readerLocker)
            {
                rfidlib_reader.RDR_Close(hreader);
            }
            hreader = UIntPtr.Zero;
        }
        /// <summary>
        /// Same inventory as GetTags, except that any exception inside the lock gives an empty list
        /// and no report is fetched when the report count is zero.
        /// </summary>
        public List<string> GetTags1()
        {
            var tags = new List<string>();
            UIntPtr invenParamSpecList = UIntPtr.Zero;
            lock (App.readerLocker)
            {
                try
                {
                    invenParamSpecList = rfidlib_reader.RDR_CreateInvenParamSpecList();
                    rfidlib_aip_iso15693.ISO15693_CreateInvenParam(invenParamSpecList, 0, 0, 0, 0);
                    int ret = rfidlib_reader.RDR_TagInventory(hreader, 1, 1, new byte[1] { 0x01 }, invenParamSpecList);
                    if (invenParamSpecList != UIntPtr.Zero) rfidlib_reader.DNODE_Destroy(invenParamSpecList);
                    // A return of -21 is accepted alongside 0, and the reports are still read.
                    if (ret != 0 && ret != -21)
                    {
                        return tags;
                    }
                    uint tagCount = rfidlib_reader.RDR_GetTagDataReportCount(hreader);
                    if (tagCount == 0) return tags;
                    UIntPtr tagReport = rfidlib_reader.RDR_GetTagDataReport(hreader, 1);

                    // Reports are pulled one by one until a zero pointer comes back; a serial seen
                    // twice is kept once.
                    while (tagReport != UIntPtr.Zero)
                    {
                        UInt32 startAddr = 0;
                        UInt32 readBlockCount = 0;
                        UInt32 dataBytesHaveRead = 0;
                        Byte tagDataLength = 0x00;
                        // The UID buffer is 8 bytes, so each serial is 16 hex chars with the
                        // dashes removed: bytes AB 01 … become "AB01…".
                        Byte[] tagData = new Byte[8];
                        ret = rfidlib_aip_iso15693.ISO15693_ParseTagDataReport(tagReport, ref startAddr, ref readBlockCount, ref dataBytesHaveRead, ref tagDataLength, tagData);
                        if (ret == 0)
                        {
                            string snStr = BitConverter.ToString(tagData, 0, tagData.Length).Replace("-", string.Empty);
                            if (!tags.Contains(snStr)) tags.Add(snStr);
                        }
                        tagReport = rfidlib_reader.RDR_GetTagDataReport(hreader, 2);
                    }
                    return tags;
                }
                catch
                {
                    return new List<string>();
                }
            }
        }
        public List<string> GetTags()
        {
            // The scratch variables are reused across reports, and each parse overwrites tagData
            // before it is converted. Exceptions from the native calls reach the caller, where
            // GetSns marks the worker as errored.
            uint startAddr = 0;
            UInt32 readBlockCount = 0;
            UInt32 dataBytesHaveRead = 0;
            Byte tagDataLength = 0x00;
            Byte[] tagData = new Byte[8];
            var tags = new List<string>();

            lock (App.readerLocker)
            {
                UIntPtr invenParamSpecList = rfidlib_reader.RDR_CreateInvenParamSpecList();
                // ISO 15693 parameters are added only when the list was created; the inventory
                // runs either way.
                if (invenParamSpecList != UIntPtr.Zero)
                {
                    rfidlib_aip_iso15693.ISO15693_CreateInvenParam(invenParamSpecList, 0, 0, 0, 0);
                }
                int ret = rfidlib_reader.RDR_TagInventory(hreader, 1, 1, new byte[1] { 0x01 }, invenParamSpecList);
                if (invenParamSpecList != UIntPtr.Zero) rfidlib_reader.DNODE_Destroy(invenParamSpecList);

                if (ret == 0 || ret == -21)
                {
                    UIntPtr tagReport = rfidlib_reader.RDR_GetTagDataReport(hreader, 1);

                    //循环取出所有标签数据
                    while (tagReport != UIntPtr.Zero)
                    {
                        if (rfidlib_aip_iso15693.ISO15693_ParseTagDataReport(tagReport, ref startAddr,
                            ref readBlockCount, ref dataBytesHaveRead, ref tagDataLength, tagData) == 0)
                        {
                            string snStr = BitConverter.ToString(tagData, 0, tagData.Length).Replace("-", "");
                            if (!tags.Contains(snStr)) tags.Add(snStr);
                        }
                        tagReport = rfidlib_reader.RDR_GetTagDataReport(hreader, 2);
                    }
                }
            }
            return tags;
        }
        public bool? GetEas(string sn)
        {
            // Returns null when the tag cannot be connected or the read fails, which lets
            // RfidWorker's three tries tell a failure from a cleared flag.
            var conTag = ConnectTag(sn);
            if (conTag == UIntPtr.Zero) return null;
            byte issued = 0x00;
            int ret = 0;
            byte afid = 0x00;
            byte dsFID = 0x00;
            uint blockSize = 0;
            uint icRef = 0;
            byte nBlocks = 0;
            lock (App.readerLocker)
            {
                // In Afi mode the tag counts as set when its Afi byte from the system info equals
                // _afiOnValue, and _afiOffValue is not consulted. Otherwise the tag counts as set
                // when the vendor check gives issued equal to 1.
                if (_isAfi)
                {
                    var uids = StringToByteArrayFastest(sn);

                    ret = rfidlib_aip_iso15693.ISO15693_GetSystemInfo(hreader, conTag, uids, ref dsFID, ref afid, ref blockSize, ref icRef, ref nBlocks);
                }
                else
                {
                    ret = rfidlib_aip_iso15693.NXPICODESLI_EASCheck(hreader, conTag, ref issued);
                }

                rfidlib_reader.RDR_TagDisconnect(hreader, conTag);
            }
            if (ret != 0) return null;
            return _isAfi ? afid == _afiOnValue : issued == 1;
        }
        public bool SetEas(string sn)
        {
            var conTag = ConnectTag(sn);
            if (conTag == UIntPtr.Zero) return false;
            var ret = 0;
            lock (App.readerLocker)
            {
                // Afi mode writes _afiOnValue into the tag's Afi byte; otherwise the native enable
                // command is sent.
                if (_isAfi) ret = rfidlib_aip_iso15693.ISO15693_WriteAFI(hreader, conTag, _afiOnValue);
                else ret = rfidlib_aip_iso15693.NXPICODESLI_EableEAS(hreader, conTag);
                rfidlib_reader.RDR_TagDisconnect(hreader, conTag);
            }

            return ret == 0;
        }
        private UIntPtr ConnectTag(string sn)
        {
            // Success is judged only by whether pIDs comes back non-zero, and every caller returns
            // early on zero.
            var pIDs = UIntPtr.Zero;
            var uids = StringToByteArrayFastest(sn);
            lock (App.readerLocker)
            {
                rfidlib_aip_iso15693.ISO15693_Connect(hreader, 0x07, 1, uids, ref pIDs);
            }
            return pIDs;
        }
        private byte[] StringToByteArrayFastest(string hex)
        {
            // An odd-length string gives null instead of a partial array.
            if (hex.Length % 2 == 1) return null;
            int arrLen = hex.Length >> 1;
            byte[] arr = new byte[arrLen];
            for (int i = 0; i < arrLen; ++i)
            {
                // Each pair becomes one byte with the high digit first: "E0" gives (14 << 4) + 0 =
                // 224.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }
            return arr;
        }
        public static int GetHexVal(char hex)
        {
            int val = hex;
            // Subtracts 48 for '0'-'9', 55 for 'A'-'F' and 87 for 'a'-'f', so 'B' gives 66 - 55 =
            // 11 and 'b' gives 98 - 87 = 11. Other characters are not rejected.
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }
        public string ReadDmMemory(string sn, byte blockCount)
        {
            var conTag = ConnectTag(sn);
            if (conTag == UIntPtr.Zero) return string.Empty;
            uint pMultiBlocksRet = 0; uint pRetBlocksNumber = 0;

            // Each block is 4 bytes, so 9 blocks need a 36-byte buffer, which becomes 72 hex
            // chars.
            var dataBuff = new byte[blockCount * 4];
            var bufferLen = (uint)dataBuff.GetLength(0);

            lock (App.readerLocker)
            {
                var ret = rfidlib_aip_iso15693.ISO15693_ReadMultiBlocks(hreader, conTag, 0, 0, blockCount,
                    ref pMultiBlocksRet, dataBuff, bufferLen, ref pRetBlocksNumber);

                rfidlib_reader.RDR_TagDisconnect(hreader, conTag);
                // A failed read returns empty text, which DMParse turns into null.
                if (ret != 0) return string.Empty;
            }
            // The count in pRetBlocksNumber is used as the number of bytes to convert, starting at
            // the beginning of the buffer.
            return BitConverter.ToString(dataBuff, 0, (int)pRetBlocksNumber).Replace("-", string.Empty);
        }
        public bool WriteDmData(string sn, Dm dmData)
        {
            var conTag = ConnectTag(sn);
            if (conTag == UIntPtr.Zero) return false;
            var dmBytes = new List<byte>();
            // The first byte holds the usage type in its upper nibble and 1 in its lower nibble:
            // Book (1) gives 0x11 and Deleted (7) gives 0x71.
            var firstByte = ((byte)dmData.TypeUsage << 4) + 1;
            dmBytes.Add((byte)firstByte);
            dmBytes.Add((byte)dmData.ComplectCount);
            dmBytes.Add((byte)dmData.ComplectNo);
            // The id is padded to 16 chars, country to 2 and the last field to 11. With one byte
            // per char under Encoding.Default that makes 3 + 16 + 2 + 11 = 32 bytes. Longer values
            // are not truncated.
            dmBytes.AddRange(Encoding.Default.GetBytes(dmData.Id.PadRight(16, '\0')));
            dmBytes.AddRange(Encoding.Default.GetBytes(dmData.Country.PadRight(2, '\0')));
            dmBytes.AddRange(Encoding.Default.GetBytes(dmData.Isil.PadRight(11, '\0')));
            // One char a byte, as DMParse hands the tag data to the CRC.
            var crc = DmWork.Crc16DMHexGet(Encoding.GetEncoding(28591).GetString(dmBytes.ToArray()));
            // The CRC's four hex digits become two bytes in string order and are inserted at byte
            // 19, right after the id, which puts them at hex chars 38-41 where DMParse looks.
            // "2b1a" inserts 0x2B, 0x1A.
            dmBytes.InsertRange(19, Enumerable.Range(0, crc.Length).Where(x => x % 2 == 0)
                    .Select(x => Convert.ToByte(crc.Substring(x, 2), 16))
                    .ToArray());
            // Two zero bytes bring the data to 36 bytes, exactly 9 blocks of 4.
            dmBytes.AddRange(Encoding.Default.GetBytes("\0\0"));
            var outData = dmBytes.ToArray();

            lock (App.readerLocker)
            {
                // All 9 blocks are written from block 0 in a single call.
                var ret = rfidlib_aip_iso15693.ISO15693_WriteMultipleBlocks(hreader, conTag, 0, 9, outData, (uint)outData.Length);
                rfidlib_reader.RDR_TagDisconnect(hreader, conTag);
                return ret == 0;

            }

        }
    }
}
