/*
 * Exposes one shared R_Pan reader as static functions that native callers can invoke, passing
 * strings as BSTRs and getting success back as a Boolean. Each function first runs
 * IDCheckReaderInitialize, which creates the reader on first use. Tag functions then require a
 * connection opened by IDOpenPort, which IDClosePort ends. Exceptions inside the try blocks become
 * false, and any data comes back through ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Lanrovo.RPan.Native
{
    public static class RPan
    {
        /// <summary>
        /// Shared by every function here and created once, then reused for the rest of the process.
        /// </summary>
        public static R_Pan reader;

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDCheckReaderInitialize()
        {
                try
                {
                    // Lazy creation: if the constructor throws, the catch returns false and reader
                    // stays null, so the next call tries again.
                    if (reader == null) reader = new R_Pan();
                    return reader != null;
                }
                catch
                {
                    return false;
                }
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDOpenPort([MarshalAs(UnmanagedType.BStr)] string comPortNo, int baudRate)
        {
                if (!IDCheckReaderInitialize()) return false;
                try
                {
                    // The string picks the transport. Text with a dot opens TCP, reusing baudRate
                    // as the port number through a ushort cast, so 70000 becomes 4464. "0" opens
                    // USB. Other text gets the prefix "COM", so "3" opens "COM3" at 8 data bits,
                    // even parity and one stop bit. A null string throws here and yields false.
                    if (comPortNo.IndexOf('.') >= 0) return reader.OpenTCP(comPortNo, (ushort)baudRate);
                    else if (comPortNo == "0") return reader.OpenUSB();
                    else return reader.OpenCOM("COM" + comPortNo, baudRate.ToString(), "8E1");
                }
                catch
                {
                    return false;
                }
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDClosePort()
        {
                if (!IDCheckReaderInitialize()) return false;
                try
                {
                    // An already closed connection reports false instead of calling Close.
                    if (!reader.IsConnected()) return false;
                    return reader.Close();
                }
                catch
                {
                    return false;
                }
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDIsPortOpened()
        {
                if (!IDCheckReaderInitialize()) return false;
                try
                {
                    return reader.IsConnected();
                }
                catch
                {
                    return false;
                }
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDInventoryGet([MarshalAs(UnmanagedType.BStr)] ref string inventoryString)
        {
                if (!IDCheckReaderInitialize()) return false;
                if (!reader.IsConnected()) return false;
                try
                {
                    // Cleared first, so a false result from the reader leaves an empty string
                    // rather than the caller's original value.
                    inventoryString = "";
                    List<string> serials = new List<string>();
                    if (!reader.GetSerialNumberList(serials)) return false;
                    // Builds a comma list. For serials A1 and B2 this gives "A1,B2,", and the next
                    // line trims it to "A1,B2". An empty list leaves "" untouched, since "" does
                    // not end with a comma.
                    for (int counter = 0; counter < serials.Count; counter++) inventoryString += serials[counter] + ",";
                    if (inventoryString.EndsWith(","))  inventoryString = inventoryString.Remove(inventoryString.Length - 1, 1);                    
                    return true;
                }
                catch
                {
                    return false;
                }
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDDMRead([MarshalAs(UnmanagedType.BStr)] string uid, [MarshalAs(UnmanagedType.BStr)] ref string typeUsage, [MarshalAs(UnmanagedType.BStr)] ref string primaryId)
        {
                if (!IDCheckReaderInitialize()) return false;
                if (!reader.IsConnected()) return false;
                try
                {                    
                   // The reader's result and both ref outputs are passed straight back to the
                   // caller.
                   return reader.DMCodeRead(uid, ref typeUsage, ref primaryId);
                }
                catch
                {
                    return false;
                }
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDDataBlockRead([MarshalAs(UnmanagedType.BStr)] string uid, byte bStart, byte bCount, [MarshalAs(UnmanagedType.BStr)] ref string res)
        {
                if (!IDCheckReaderInitialize()) return false;
                if (!reader.IsConnected()) return false;
                try
                {
                    // Counts as success whenever DataBlockRead returns without throwing. bStart
                    // and bCount are forwarded unchecked.
                    res = reader.DataBlockRead(uid, bStart, bCount);
                    return true;
                }
                catch
                {
                    return false;
                }
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDSetEas([MarshalAs(UnmanagedType.BStr)] string uid, byte eas)
        {
                if (!IDCheckReaderInitialize()) return false;
                if (!reader.IsConnected()) return false;
                try
                {
                    // Only 0x01 sets the flag; 0 and every other value reset it.
                    if (eas == 0x01) return reader.EasSet(uid);
                    else return reader.EasReset(uid);
                }
                catch 
                {
                    return false;
                }    
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDGetEas([MarshalAs(UnmanagedType.BStr)] string uid, ref byte eas)
        {
                if (!IDCheckReaderInitialize()) return false;
                if (!reader.IsConnected()) return false;
                try
                {
                    // The reader fills eas. The return value comes from EasCheck itself.
                    return reader.EasCheck(uid, ref eas);                    
                }
                catch
                {
                    return false;
                }            
        }

        public static String ByteArrayToString(byte[] bytes)
        {
            // BitConverter yields "0A-FF" for bytes 0x0A and 0xFF, and stripping the dashes gives
            // "0AFF". An empty array gives "".
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        [Obfuscation(Feature = "DllExport")]
        public static Boolean IDJournalInventoryGet([MarshalAs(UnmanagedType.BStr)] ref string inventoryString)
        {
                if (!IDCheckReaderInitialize()) return false;
                if (!reader.IsConnected()) return false;
                try
                {
                    inventoryString = "";
                    List<string> serials = new List<string>();
                    // Works like IDInventoryGet, but the serials come from the reader's journal
                    // instead of a live inventory.
                    if (!reader.GetSerialsNumberListFromJournal(serials)) return false;
                    for (int counter = 0; counter < serials.Count; counter++) inventoryString += serials[counter] + ",";
                    if (inventoryString.EndsWith(","))  inventoryString = inventoryString.Remove(inventoryString.Length - 1, 1);                    
                    return true;
                }
                catch
                {
                    return false;
                }
        }        
    } //end RPan
} //end namespace
