/*
 * Decodes a book id from raw tag memory. The high four bits of the first byte choose the encoding,
 * and the second byte gives the length of the id bytes that follow. The encodings are hex digits
 * read as one number, two decimal digits per byte, 5-, 6- or 7-bit character packing, UTF-16 or
 * UTF-8. Input that is short or has an unknown type gives null.
 */
using System;
using System.Linq;
using System.Text;

namespace Inventory.Db
{
    public static class SpecDmMode
    {
        //1 - 2.19.2 регистрационный код (отображ. в HEX)
        //2 - 2.57.3 число (отображ. в привычном вида)
        //3 - 2.114.4 кол-во бит для кода (BCD-8) 
        //4 - 2.115.5 кол-во бит для кода (Western) 
        //5 - 2.116.6 код ANSI (0 es ist nichts zutun)
        //6 - 2.119.7 код ASCII 2 байта на букву (UNICODE)
        //7 - 2.120.8 код ASCII 1 байт на букву 
        public static string GetBookId(byte[] data)
        {
            if (data == null || data.Length < 2) return null;

            byte dataType = (byte)(data[0] >> 4);
            int bookIdLength = data[1];
            if (data.Length < bookIdLength + 2) return null;
            var source = new byte[bookIdLength];
            Array.Copy(data, 2, source, 0, bookIdLength);

            switch (dataType)
            {
                case 1:
                    // Example: the bytes 01 2C give the hex text '012C', which is read as 300.
                    return Convert.ToInt32(string.Join("", source.Select(x => Convert.ToString(x, 16).PadLeft(2, '0'))), 16).ToString();
                case 2:
                    // Each byte prints as two decimal digits, so the bytes 7 and 12 give '0712'.
                    return string.Join("", source.Select(x => x.ToString("00")));
                case 3:
                case 4:
                case 5:
                    return GetStringByBits(source, (byte)(dataType + 2));
                case 6:
                    return Encoding.Unicode.GetString(source);
                case 7:
                    return Encoding.UTF8.GetString(source);
            }
            return null;
        }
        private static string GetStringByBits(byte[] array, byte bitLength)
        {
            var source = string.Join("", array.Select(x => Convert.ToString(x, 2).PadLeft(8, '0')));

            int count = source.Length / bitLength;
            var result = string.Empty;

            for (int i = 0; i < count; i++)
            {
                byte code = (byte)Convert.ToInt32(source.Substring(i * bitLength, bitLength), 2);
                // For 5- and 6-bit codes, values under 48 are raised by 64, so the code 1 becomes
                // 65, which is 'A'.
                if (bitLength < 7 && code < 48) code += 64;
                result += Convert.ToChar(code);

            }
            return result;

        }
    }
}
