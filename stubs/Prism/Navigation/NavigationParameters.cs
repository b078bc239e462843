// Stand-in for Prism.Unity.Forms 7.2 (not served here): only the members CyleRia calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Prism.Navigation
{
    /// <summary>
    /// Ordered key/value pairs. Values are kept as given; a repeated key does not throw and the
    /// indexer returns the first value under it (null for a missing key).
    /// </summary>
    public class NavigationParameters : INavigationParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        /// <summary>
        /// How the navigation carrying these parameters came about; read by GetNavigationMode().
        /// </summary>
        internal NavigationMode Mode { get; set; } = NavigationMode.New;

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                {
                    if (entry.Key == key)
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return _entries.Any(e => e.Key == key);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Query-string form, e.g. "?a=1&amp;b=x"; empty when there are no entries.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            foreach (var entry in _entries)
            {
                builder.Append(builder.Length == 0 ? '?' : '&');
                builder.Append(Uri.EscapeDataString(entry.Key ?? string.Empty));
                builder.Append('=');
                builder.Append(Uri.EscapeDataString(entry.Value?.ToString() ?? string.Empty));
            }

            return builder.ToString();
        }

        /// <summary>
        /// The parameters one navigation segment receives: a copy of every entry of the given
        /// parameters.
        /// </summary>
        internal static NavigationParameters ForSegment(INavigationParameters parameters, NavigationMode mode)
        {
            var result = new NavigationParameters { Mode = mode };

            if (parameters != null)
            {
                foreach (var entry in parameters)
                {
                    result.Add(entry.Key, entry.Value);
                }
            }

            return result;
        }
    }
}
