/*
 * Reads one attribute of a chosen type from the declared field behind an enum value, by
 * reflection.
 */
using System;
using System.Linq;

namespace XlDeviceAccess.Api
{
    public static class EnumExtensions
    {
        public static TAttribute GetAttribute<TAttribute>(this Enum value)
            where TAttribute : Attribute
        {
            var type = value.GetType();
            var name = Enum.GetName(type, value);
            // Undeclared values, e.g. (XlStatus)999, have no field name and return null.
            if (name == null)
            {
                return null;
            }
            return type.GetField(name)
                .GetCustomAttributes(false)
                .OfType<TAttribute>()
                .SingleOrDefault();
        }
    }
}
