/*
 * Returns the text of an enum value's Description attribute, or the value's name when it has none.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace SolmeRex
{
    public static class EnumHelpers
    {
        public static string GetEnumDescription(Enum value)
        {
            // Only a value that matches a single declared member has a field here; any other value
            // leaves fi null.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            return value.ToString();

        }
    }
}
