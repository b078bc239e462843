/*
 * An attribute with no data, exposing one shared Default instance.
 */
using System;

namespace CyleRia.Extensions
{
    public class IgnoreAttribute : Attribute
    {
        public IgnoreAttribute()
        {
        }

        public static readonly IgnoreAttribute Default = new IgnoreAttribute();
    }
}
