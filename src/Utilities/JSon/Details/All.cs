/*
 * Handlers that a syntax-driven parser calls with Accept, Backstep or Finish results to build JSON
 * values on a JSonBuffer's value stack, plus a Writer that turns a Value tree back into JSON text.
 * Literal handlers push one Value on Finish. String and number handlers open a text buffer with
 * PushNew, and characters reach it through AddChar from WriteChar, WriteEsc and WriteHex; Finish
 * pops the text into a Value, and Backstep discards it. Array and object handlers note the stack
 * depth at their first Accept and, on Finish, fold everything pushed since then into one list or
 * dictionary. Several handlers set per-instance state on their first call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Utilities.JSon;
using Utilities.Syntax;

namespace Utilities.JSon.Details
{
    class TrueMake : IHandler
    {
        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            if (result == Result.Finish)
            {
                (buffer as JSonBuffer).PushValue(new Value(true));
            }
        }
    }

    class FalseMake : IHandler
    {
        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            if (result == Result.Finish)
            {
                (buffer as JSonBuffer).PushValue(new Value(false));
            }
        }
    }

    class NullMake : IHandler
    {
        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            if (result == Result.Finish)
            {
                (buffer as JSonBuffer).PushValue(new Value());
            }
        }
    }

    /// <summary>
    /// Index is the value count at the first Accept, so on Finish the elements are the values at
    /// and above it. Example: with 2 values already stacked, Index=2; after elements 1,2,3 the
    /// count is 5, the list takes positions 2..4, RemoveRange(2,3) drops them, and one array Value
    /// is pushed, leaving 3.
    /// </summary>
    class ArrayMake : IHandler
    {
        private bool First = true;
        private int Index;

        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            var jbuff = buffer as JSonBuffer;
            if (First)
            {
                if (result == Result.Accept)
                {
                    First = false;
                    Index = jbuff.Values.Count;
                }
            }
            if (result == Result.Finish)
            {
                var list = new List<Value>();
                for (var i = Index; i < jbuff.Values.Count; ++i)
                {
                    list.Add(jbuff.Values[i]);
                }
                // If Index exceeds the current count, the count argument is negative and
                // RemoveRange throws; that is swallowed and an empty list is still pushed.
                try
                {
                    jbuff.Values.RemoveRange(Index, jbuff.Values.Count - Index);
                }
                catch (ArgumentException) { }

                jbuff.PushValue(new Value(list));
            }
        }
    }

    /// <summary>
    /// The text buffer is pushed on the first call, whatever the result, and it collects every
    /// accepted character until Finish parses it or Backstep drops it.
    /// </summary>
    class NumberMake : IHandler
    {
        private bool First = true;

        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            if (First)
            {
                First = false;
                buffer.PushNew();
            }
            if (result == Result.Accept)
            {
                buffer.AddChar(ch);
            }
            else if (result == Result.Backstep)
            {
                buffer.Pop();
            }
            else if (result == Result.Finish)
            {
                var jbuff = buffer as JSonBuffer;
                var str = buffer.Pop();
                // Text that fits an int becomes an Int64 Value; anything else, such as "1.5",
                // "1e3" or "3000000000", which overflows int, goes to double.Parse.
                int? i_num = ParseInt(str);
                if (i_num != null)
                {
                    jbuff.PushValue(new Value((long)i_num.Value));
                    return;
                }
                jbuff.PushValue(new Value(double.Parse(str, CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Turns format and overflow failures into null, so that the caller can fall back to
        /// parsing a double.
        /// </summary>
        private int? ParseInt(string str)
        {
            try
            {
                // Parsed with the invariant culture, like the double branch.
                return int.Parse(str, CultureInfo.InvariantCulture);
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            return null;
        }
    }

    /// <summary>
    /// Accepted hex digits accumulate in Str; on Finish they become one character in the current
    /// text, e.g. "0041" gives 65, which is 'A'.
    /// </summary>
    class WriteHex : IHandler
    {
        private string Str = string.Empty;

        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            if (result == Result.Accept)
            {
                Str += ch.ToString();
            }
            else if (result == Result.Finish)
            {
                var i = int.Parse(Str, NumberStyles.HexNumber);
                buffer.AddChar((char)i);
            }
        }
    }

    class WriteEsc : IHandler
    {
        /// <summary>
        /// The two tables are aligned by position: the escape letter at index i stands for the
        /// character at index i of esc_value_list, e.g. 'n' at index 3 maps to '\n'.
        /// </summary>
        private static readonly string esc_char_list = new string(new char[] { '"', '\\', '/', 'b', 'f', 'n', 'r', 't' });
        private static readonly string esc_value_list = new string(new char[] { '"', '\\', '/', '\b', '\f', '\n', '\r', '\t' });

        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            if (result == Result.Accept)
            {
                // Letters missing from the table map to '\0' and add nothing to the text.
                var ch2 = ToValue(ch);
                if (ch2 != '\0')
                    buffer.AddChar(ch2);
            }
        }

        public static char ToValue(char ch)
        {
            int index = esc_char_list.IndexOf(ch);
            if (index < 0)
                return '\0';
            return esc_value_list[index];
        }

        public static char ToEscape(char ch)
        {
            int index = esc_value_list.IndexOf(ch);
            if (index < 0)
                return '\0';
            return esc_char_list[index];
        }
    }

    class WriteChar : IHandler
    {
        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            if (result == Result.Accept)
            {
                buffer.AddChar(ch);
            }
        }
    }

    /// <summary>
    /// Opens the text buffer on its first call; the character handlers fill it, and Finish pops it
    /// into a string Value.
    /// </summary>
    class StringMake : IHandler
    {
        private bool Created;

        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            if (!Created)
            {
                Created = true;
                buffer.PushNew();
            }
            if (result == Result.Finish)
            {
                var str = buffer.Pop();
                (buffer as JSonBuffer).PushValue(new Value(str));
            }
            else if (result == Result.Backstep)
            {
                buffer.Pop();
            }
        }
    }

    /// <summary>
    /// On Finish, pairs are popped from the top, value before key, because each key was pushed
    /// before its value. Because pairs are taken last-first, a duplicate key keeps its first value:
    /// {"a":1,"a":2} gives a=1.
    /// </summary>
    class ObjectMake : IHandler
    {
        private bool First = true;
        private int Index;

        public void Update(Utilities.Syntax.Buffer buffer, Result result, char ch)
        {
            var jbuff = buffer as JSonBuffer;
            if (First)
            {
                if (result == Result.Accept)
                {
                    First = false;
                    Index = jbuff.Values.Count;
                }
            }
            if (result == Result.Finish)
            {
                var dict = new Dictionary<string, Value>();
                while (jbuff.Values.Count > Index)
                {
                    var val = jbuff.PopValue();
                    var key = jbuff.PopValue();
                    dict[key.String] = val;
                }
                jbuff.PushValue(new Value(dict));
            }
        }
    }

    /// <summary>
    /// Only GetString creates a Writer: it writes one Value tree into the StringBuilder, returns
    /// its text and disposes the StringWriter.
    /// </summary>
    class Writer : IDisposable
    {
        private readonly StringWriter w;
        private readonly StringBuilder Builder = new StringBuilder();

        private Writer()
        {
            this.w = new StringWriter(this.Builder);
        }

        /// <summary>
        /// Null is checked first. Otherwise every accessor is read, and the first non-null one wins
        /// in this order: string, object, array, ULong, Int64, Double, Bool. If none is set,
        /// nothing is written.
        /// </summary>
        private void Write(Value val)
        {
            if (val.IsNull)
            {
                this.w.Write("null");
            }
            else
            {
                var str = val.String;
                var obj = val.Obj;
                var arr = val.Array;
                var longv = val.Int64;
                var doublev = val.Double;
                var boolv = val.Bool;
                var ulongv = val.ULong;
                if (str != null)
                {
                    this.Write(str);
                }
                else if (obj != null)
                {
                    this.Write(obj);
                }
                else if (arr != null)
                {
                    this.Write(arr);
                }
                else if (ulongv != null)
                {
                    this.w.Write(ulongv.Value.ToString());
                }
                else if (longv != null)
                {
                    this.w.Write(longv.Value.ToString(CultureInfo.InvariantCulture));
                }
                else if (doublev != null)
                {
                    // "R" with the invariant culture gives a '.' decimal point and an ASCII minus.
                    var dstr = doublev.Value.ToString("R", CultureInfo.InvariantCulture);
                    this.w.Write(dstr);
                }
                else if (boolv != null)
                {
                    this.w.Write(boolv.Value ? "true" : "false");
                }
            }
        }

        private void Write(string str)
        {
            this.w.Write('\"');
            foreach (var ch in str)
            {
                // Only characters from 0x08 to '\\' can have an escape; other control characters
                // are written as \u00XX, the rest as they are.
                if (ch >= (char)0x08 && ch <= '\\')
                {
                    var ch2 = WriteEsc.ToEscape(ch);
                    if (ch2 > '\0')
                    {
                        this.w.Write('\\');
                        this.w.Write(ch2);
                        continue;
                    }
                }
                if (ch < ' ')
                    this.w.Write("\\u{0:x4}", (int)ch);
                else
                    this.w.Write(ch);
            }
            this.w.Write('\"');
        }

        /// <summary>
        /// first turns true after the first pair is written, so a comma goes before every later
        /// pair; pairs follow the dictionary's enumeration order.
        /// </summary>
        private void Write(Dictionary<string, Value> obj)
        {
            var first = false;
            this.w.Write('{');
            foreach (var item in obj)
            {
                if (first)
                {
                    this.w.Write(',');
                }
                this.Write(item.Key);
                this.w.Write(':');
                this.Write(item.Value);
                first = true;
            }
            this.w.Write('}');
        }

        /// <summary>
        /// Uses the same comma rule as objects; each element is written recursively through
        /// Write(Value).
        /// </summary>
        private void Write(IEnumerable<Value> arr)
        {
            var first = false;
            this.w.Write('[');
            foreach (var item in arr)
            {
                if (first)
                {
                    this.w.Write(',');
                }
                this.Write(item);
                first = true;
            }
            this.w.Write(']');
        }

        private string Read()
        {
            return this.Builder.ToString();
        }

        public static string GetString(Value val)
        {
            using (var w = new Writer())
            {
                w.Write(val);
                return w.Read();
            }
        }

        public void Dispose()
        {
            this.w.Dispose();
        }
    }
}
