/*
 * An extension method that returns an enum value's Description text, or the value's name when its
 * field has no attributes.
 */
using System;
using System.ComponentModel;

namespace Inventory.Converters
{
    public static class EnumGetDescription
    {
        public static string GetDescription(this Enum enumObj)
        {
            var fieldInfo = enumObj.GetType().GetField(enumObj.ToString());
            var attribArray = fieldInfo.GetCustomAttributes(false);
            if (attribArray.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                // Only the first attribute is used. If it is not a DescriptionAttribute, attrib is
                // null and reading Description throws.
                var attrib = attribArray[0] as DescriptionAttribute;
                return attrib.Description;
            }
        }
    }
}
