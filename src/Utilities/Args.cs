using System.Collections.Generic;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Command line of the form /key=value, /key="a value" or /flag (a flag gets an empty value).
    /// </summary>
    public class Args
    {
        private readonly StringBuilder Line = new StringBuilder();

        public static Dictionary<string, string> GetDict(string[] args)
        {
            var dict = new Dictionary<string, string>();
            foreach (var arg in args)
            {
                if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
                    continue;
                int i = arg.IndexOf('=');
                if (i < 0)
                    dict[arg.Substring(1)] = string.Empty;
                else
                    dict[arg.Substring(1, i - 1)] = Unquote(arg.Substring(i + 1));
            }
            return dict;
        }

        private static string Unquote(string value)
        {
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                return value.Substring(1, value.Length - 2);
            return value;
        }

        public void AppendKey(string key)
        {
            if (Line.Length > 0)
                Line.Append(' ');
            Line.Append('/').Append(key);
        }

        public void Append(string key, string value)
        {
            AppendKey(key);
            // backslashes before the closing quote are doubled, or Windows reads \" as a quote
            int n = value.Length - value.TrimEnd('\\').Length;
            Line.Append("=\"").Append(value).Append('\\', n).Append('"');
        }

        /// <summary>
        /// Appends the key with its value from the configuration; a missing key adds nothing.
        /// </summary>
        public void Append(Configuration config, string key)
        {
            if (config.Contains(key))
                Append(key, config[key]);
        }

        public override string ToString()
        {
            return Line.ToString();
        }
    }
}
