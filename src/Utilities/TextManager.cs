using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Utilities
{
    /// <summary>
    /// Texts by key from the embedded resource named by the template with the language in place of
    /// {0}. Each line is key=value; "\n" in a value is a line break; lines starting with # are
    /// comments. A missing key reads as the key itself.
    /// </summary>
    public class TextManager
    {
        private readonly string Template;
        private Dictionary<string, string> Texts = new Dictionary<string, string>();

        public string Lang { get; private set; }

        public TextManager(string resourceNameTemplate, string lang)
        {
            Template = resourceNameTemplate;
            Lang = lang;
        }

        public string this[string key] => Texts.TryGetValue(key, out string v) ? v : key;

        public void Load(string lang)
        {
            var name = string.Format(Template, lang);
            var texts = new Dictionary<string, string>();
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new FileNotFoundException("No text resource", name);
                using (var reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int i = line.IndexOf('=');
                        if (i > 0 && !line.StartsWith("#"))
                            texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim().Replace("\\n", "\n");
                    }
                }
            }
            Texts = texts;
            Lang = lang;
        }
    }
}
