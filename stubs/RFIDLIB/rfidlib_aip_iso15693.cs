// Stand-in for the ISO 15693 part of the vendor's RFIDLIB .NET wrapper, over the text-file field of
// Field.cs. Results are 0 for success.
using System;
using System.Collections.Generic;

namespace RFIDLIB
{
    public static class rfidlib_aip_iso15693
    {
        public static UIntPtr ISO15693_CreateInvenParam(UIntPtr invenParamSpecList, byte antennaId, byte useAfi, byte afi, byte slotType)
        {
            return Field.NewHandle();
        }

        /// <summary>
        /// Gives the report's UID in tagData, its bytes in the field file's order.
        /// </summary>
        public static int ISO15693_ParseTagDataReport(UIntPtr report, ref uint startAddr, ref uint readBlockCount, ref uint dataBytesHaveRead, ref byte tagDataLength, byte[] tagData)
        {
            lock (Field.Sync)
            {
                string uid;
                if (!Field.Reports.TryGetValue(report, out uid) || tagData == null || tagData.Length < 8) return Field.Failed;
                Field.FromHex(uid).CopyTo(tagData, 0);
                tagDataLength = 8;
                return Field.Ok;
            }
        }

        /// <summary>
        /// Fails for a UID that is not in the field.
        /// </summary>
        public static int ISO15693_Connect(UIntPtr hreader, uint tagType, byte addressMode, byte[] uid, ref UIntPtr htag)
        {
            lock (Field.Sync)
            {
                if (uid == null || !Field.Readers.ContainsKey(hreader)) return Field.Failed;
                var uids = Field.Uids();
                var wanted = BitConverter.ToString(uid).Replace("-", "");
                if (uids == null || !uids.Contains(wanted)) return Field.Failed;
                htag = Field.NewHandle();
                Field.Tags[htag] = new KeyValuePair<UIntPtr, string>(hreader, wanted);
                return Field.Ok;
            }
        }

        public static int ISO15693_GetSystemInfo(UIntPtr hreader, UIntPtr htag, byte[] uid, ref byte dsfid, ref byte afi, ref uint blockSize, ref uint icRef, ref byte blockCount)
        {
            byte tagAfi = 0, tagBlocks = 0;
            var ret = Field.OnTag(hreader, htag, false, tag =>
            {
                tagAfi = tag.Afi;
                tagBlocks = (byte)(tag.Memory.Length / 4);
                return true;
            });
            if (ret != Field.Ok) return ret;
            dsfid = 0;
            afi = tagAfi;
            blockSize = 4;
            icRef = 0;
            blockCount = tagBlocks;
            return ret;
        }

        /// <summary>
        /// Reads whole blocks inside the tag's memory into buffer; bytesRead is the number of bytes.
        /// </summary>
        public static int ISO15693_ReadMultiBlocks(UIntPtr hreader, UIntPtr htag, int option, uint startBlock, uint blockCount, ref uint blocksRead, byte[] buffer, uint bufferLength, ref uint bytesRead)
        {
            var length = (int)blockCount * 4;
            var ret = Field.OnTag(hreader, htag, false, tag =>
            {
                if ((startBlock + blockCount) * 4 > tag.Memory.Length || length > bufferLength || length > buffer.Length) return false;
                Array.Copy(tag.Memory, startBlock * 4, buffer, 0, length);
                return true;
            });
            if (ret != Field.Ok) return ret;
            blocksRead = blockCount;
            bytesRead = (uint)length;
            return ret;
        }

        public static int ISO15693_WriteMultipleBlocks(UIntPtr hreader, UIntPtr htag, uint startBlock, uint blockCount, byte[] data, uint dataLength)
        {
            var length = (int)blockCount * 4;
            return Field.OnTag(hreader, htag, true, tag =>
            {
                if ((startBlock + blockCount) * 4 > tag.Memory.Length || length > dataLength || length > data.Length) return false;
                Array.Copy(data, 0, tag.Memory, startBlock * 4, length);
                return true;
            });
        }

        public static int ISO15693_WriteAFI(UIntPtr hreader, UIntPtr htag, byte afi)
        {
            return Field.OnTag(hreader, htag, true, tag => { tag.Afi = afi; return true; });
        }

        public static int NXPICODESLI_EASCheck(UIntPtr hreader, UIntPtr htag, ref byte eas)
        {
            var on = false;
            var ret = Field.OnTag(hreader, htag, false, tag => { on = tag.Eas; return true; });
            if (ret == Field.Ok) eas = (byte)(on ? 1 : 0);
            return ret;
        }

        public static int NXPICODESLI_EableEAS(UIntPtr hreader, UIntPtr htag)
        {
            return Field.OnTag(hreader, htag, true, tag => { tag.Eas = true; return true; });
        }

        public static int NXPICODESLI_DisableEAS(UIntPtr hreader, UIntPtr htag)
        {
            return Field.OnTag(hreader, htag, true, tag => { tag.Eas = false; return true; });
        }
    }
}
