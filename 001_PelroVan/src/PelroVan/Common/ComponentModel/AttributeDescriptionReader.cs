/*
 * Reads the text of a [Description] attribute; an enum value without one reads as its name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Pelrovan.Common.ComponentModel
{
    public static class AttributeDescriptionReader
    {
        public static string GetEnumValueDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null :
                (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
