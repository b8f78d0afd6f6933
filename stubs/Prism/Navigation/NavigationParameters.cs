// Stand-in for Prism.Forms 7.0 (Prism.Navigation.NavigationParameters): ordered key/value pairs handed to the
// INavigatingAware/INavigatedAware members of the pages of one navigation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Navigation
{
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                {
                    if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                        return entry.Value;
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
            return _entries.Exists(e => string.Equals(e.Key, key, StringComparison.Ordinal));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
