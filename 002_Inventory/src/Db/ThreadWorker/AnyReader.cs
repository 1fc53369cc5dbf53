/*
 * Wraps a native RFID library for one reader. Every native call is made under App.readerLocker, so
 * only one thread uses the reader at a time. In OneOpenMode the device is opened and closed
 * explicitly and its open state is asked directly; otherwise OpenReader only checks that the
 * reader reports online. The other methods list tag serials, read and set the EAS flag, and read
 * or write a tag's DM memory by serial. Each treats a library return code of 1 as success.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
namespace Inventory.Db.ThreadWorker
{
    class AnyReader :IReader
    {


        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidReadDataByCfgPtr(ref int tagsCount, StringBuilder data, int readerNo = 1, int fullDm = 0, int eas = 0, int readTypeID = -1);


        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidDM15RawReadPtr(StringBuilder uid, int byteCount, StringBuilder dm, int readerNo = 1);


        [DllImport("EasyBook_Rfid.dll")]
        public static extern int DeviceOpen(int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int DeviceClose(int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int DeviceIsOpened(int readerNo = 1);



        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidDM15WritePtr(StringBuilder uid, StringBuilder dm, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidEASSetPtr(StringBuilder uid, byte value, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidEASGetPtr(StringBuilder uid, ref byte value, int readerNo = 1);


        [DllImport("EasyBook_Rfid.dll")]
        public static extern int IsReaderOnline(ref int stateOk, int readerNo = 1);


        public bool IsReaderOpen
        {
            get
            {
                lock (App.readerLocker)
                {

                    if (App.Config.OneOpenMode) return DeviceIsOpened() == 1;
                    var stateOk = 0;
                    // Both the call result and the reported state must be 1.
                    return IsReaderOnline(ref stateOk) == 1 && stateOk == 1;
                }
            }
        }

        public bool OpenReader()
        {
            if (App.Config.OneOpenMode)
            {
                lock (App.readerLocker)
                {
                    return DeviceOpen() == 1;
                }
            }
            // Without OneOpenMode nothing is opened here; the result only says whether the reader
            // is online.
            return IsReaderOpen;
        }

        /// <summary>
        /// Does nothing unless OneOpenMode is set.
        /// </summary>
        public void CloseReader()
        {
            if (App.Config.OneOpenMode)
            {
                lock (App.readerLocker)
                {
                    DeviceClose();
                }
            }
        }



        public List<string> GetTags()
        {
            int tagsCount = 0;
            // Fixed 1000-character buffer that the library fills with the tag list.
            var tagsData = new StringBuilder(1000);
            var tagsStrings = new List<string>();

            lock (App.readerLocker)
            {
                var result = RfidReadDataByCfgPtr(ref tagsCount, tagsData);
                if (result != 1) return tagsStrings;
            }
            if (tagsCount == 0) return tagsStrings;
            // Entries are comma separated, each as serial=value. Only the part before '=' is kept,
            // and duplicates are dropped, so 'A=1,B=2,A=3' gives A and B.
            var newStrings = tagsData.ToString().Split(',');
            foreach (var x in newStrings)
            {
                string newSn = x.Split('=')[0];
                if (!tagsStrings.Contains(newSn))
                    tagsStrings.Add(newSn);
            }
            return tagsStrings;
        }

        public bool? GetEas(string sn)
        {
            var snBuilder = new StringBuilder(sn);
            byte result = 0;
            int readResult = 0;
            lock (App.readerLocker)
            {
                readResult = RfidEASGetPtr(snBuilder, ref result);
            }
            // Null means the read failed; otherwise the result is true only when the flag byte is
            // 1.
            if (readResult != 1) return null;
            return result == 1;
        }

        public bool SetEas(string sn)
        {
            StringBuilder uid = new StringBuilder(sn);
            lock (App.readerLocker)
            {
                // Sets the flag value to 1.
                var result = RfidEASSetPtr(uid, 1);
                return result == 1;
            }
        }

        public string ReadDmMemory(string sn, byte blockCount)
        {
            var snBuilder = new StringBuilder(sn);
            var bufferBuilder = new StringBuilder(100);
            lock (App.readerLocker)
            {
                // The byte count is four per block, so blockCount 3 asks for 12 bytes. The return
                // code is ignored, so the caller gets whatever text is in the buffer.
                RfidDM15RawReadPtr(snBuilder, blockCount * 4, bufferBuilder);
            }
            return bufferBuilder.ToString();
        }

        public bool WriteDmData(string sn, Dm dm)
        {
            var snBuilder = new StringBuilder(sn);
            // The library receives one semicolon-separated text: the usage as a number, the set
            // number, the set count, Id, Country and Isil.
            var msg = string.Format("{0};{1};{2};{3};{4};{5}", (int)dm.TypeUsage, dm.ComplectNo, dm.ComplectCount, dm.Id, dm.Country, dm.Isil);
            var bufferBuilder = new StringBuilder(msg);
            lock(App.readerLocker)
            {
                var result = RfidDM15WritePtr(snBuilder, bufferBuilder);
                return result == 1;
            }
        }


        
    }

    public class Dm
    {

        public TypeUsage TypeUsage;

        public string Country;

        public string Isil;

        public int ComplectNo;

        public int ComplectCount;

        public string Id;
        /// <summary>
        /// Two Dm values are equal when usage, country and Isil match; the set numbers and Id are
        /// not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var dm = obj as Dm;
            if (dm == null) return false;
            return TypeUsage == dm.TypeUsage && Country == dm.Country && Isil == dm.Isil;
        }
    }
}
