/*
 * Returns the text of a tagged field, from just after its code up to the next '|'. It first looks
 * for the code with a '|' before it, then for the bare code, so a field at the very start still
 * matches. Example: '...|AJTitle|AQ1' with 'AJ' gives 'Title'. A missing field, or one with no
 * closing '|', gives an empty string.
 */
using System;

namespace Inventory.Db
{
    static class StringParser
    {
        public static string GetField(string data, string fieldId, int fieldLen=0)
        {
            fieldId = "|" + fieldId;
            var sectionPointer = data.IndexOf(fieldId, StringComparison.Ordinal);
            if (sectionPointer < 0) {
                fieldId = fieldId.Remove(0,1);
                sectionPointer = data.IndexOf(fieldId, StringComparison.Ordinal);
            }
            if (sectionPointer < 0) return "";
            sectionPointer += fieldId.Length;
            var rest = data.Substring(sectionPointer);
            int separator;
            if (fieldLen > 0) separator = sectionPointer + fieldLen;
            else separator = rest.IndexOf('|');

            return separator < 0 ? "" : rest.Substring(0, fieldLen == 0 ? separator : fieldLen);
        }
    }
}
