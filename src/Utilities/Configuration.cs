using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// String settings of the installer. A missing key reads as null; a flag is on when its key is
    /// present and its value is neither "0" nor "false".
    /// </summary>
    public class Configuration
    {
        private readonly Dictionary<string, string> Values;

        public Configuration(Dictionary<string, string> values)
        {
            Values = new Dictionary<string, string>(values);
        }

        public string this[string key]
        {
            get { return Values.TryGetValue(key, out string v) ? v : null; }
            set { Values[key] = value; }
        }

        public bool Contains(string key)
        {
            return Values.ContainsKey(key);
        }

        public string Get(string key, string def)
        {
            return Values.TryGetValue(key, out string v) ? v : def;
        }

        public bool Mark(string key)
        {
            return Values.TryGetValue(key, out string v) && v != "0" && v.ToLowerInvariant() != "false";
        }

        public void SetMark(string key, bool on)
        {
            Values[key] = on ? "1" : "0";
        }

        public void Merge(IDictionary<string, string> values, bool overwrite)
        {
            foreach (var pair in values)
                if (overwrite || !Values.ContainsKey(pair.Key))
                    Values[pair.Key] = pair.Value;
        }
    }
}
