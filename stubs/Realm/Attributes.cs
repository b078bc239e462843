// Stand-in for Realm (not served here): the model attributes CyleRia uses.
using System;

namespace Realms
{
    /// <summary>
    /// Marks the key property (string or integer); Add with update replaces the stored object with the same key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property that is never written to the store's file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute
    {
    }

    /// <summary>
    /// Kept for the models' constructors; it has no effect here.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }
}
