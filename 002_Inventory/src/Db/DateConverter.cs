/*
 * Formats a timestamp as eight date digits, four spaces and six time digits.
 */
using System;

namespace Inventory.Db
{
    static class DateConverter
    {
        public static string DateToSipFormat(DateTime date)
        {
            return date.ToString("yyyyMMdd    HHmmss");
        }
    }
}
