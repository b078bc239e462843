// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System.Collections.Generic;

namespace Prism.Navigation
{
    /// <summary>
    /// Key/value pairs handed through a navigation. A key may be added more than once; the indexer
    /// returns the first value.
    /// </summary>
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);
    }
}
