using System.IO;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Writes one line per record: the name, then the name/value pairs as name=value.
    /// </summary>
    public class Logger
    {
        private readonly TextWriter Out;

        public Logger(TextWriter output)
        {
            Out = output;
        }

        public void Write(string name, params object[] pairs)
        {
            var b = new StringBuilder(name);
            for (int i = 0; i < pairs.Length; i += 2)
                b.Append(' ').Append(pairs[i]).Append('=').Append(i + 1 < pairs.Length ? pairs[i + 1] : string.Empty);
            lock (Out)
                Out.WriteLine(b.ToString());
        }
    }
}
