/*
 * Reads the first attribute of type T declared on an enum value's member, or returns null if there
 * is none; a value with no named member leaves memInfo empty, and indexing it throws.
 */
using System;

namespace CyleRia.Extensions
{
    public static class EnumsExtension
    {
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : System.Attribute
        {
            var type = enumVal.GetType();
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);

            return (attributes.Length > 0) ? (T)attributes[0] : null;
        }
    }
}
