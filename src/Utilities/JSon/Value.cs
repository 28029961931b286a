using System.Collections.Generic;
using System.Linq;
using Utilities.JSon.Details;

namespace Utilities.JSon
{
    /// <summary>
    /// Values stacked by the JSON handlers while a text is parsed.
    /// </summary>
    public class JSonBuffer : Syntax.Buffer
    {
        public List<Value> Values { get; } = new List<Value>();

        public void PushValue(Value value)
        {
            Values.Add(value);
        }

        public Value PopValue()
        {
            var v = Values[Values.Count - 1];
            Values.RemoveAt(Values.Count - 1);
            return v;
        }
    }

    /// <summary>
    /// A JSON value: object, array, string, integer, double, boolean or null. Each view is null
    /// unless the value holds that kind.
    /// </summary>
    public class Value
    {
        private readonly object Data;

        public Value() { }
        public Value(bool v) { Data = v; }
        public Value(long v) { Data = v; }
        public Value(ulong v) { Data = v; }
        public Value(double v) { Data = v; }
        public Value(string v) { Data = v; }
        public Value(IEnumerable<Value> v) { Data = v.ToList(); }
        public Value(Dictionary<string, Value> v) { Data = v; }

        public bool IsNull => Data == null;
        public Dictionary<string, Value> Obj => Data as Dictionary<string, Value>;
        public List<Value> Array => Data as List<Value>;
        public string String => Data as string;
        public long? Int64 => Data as long?;
        public ulong? ULong => Data as ulong?;
        public double? Double => Data as double?;
        public bool? Bool => Data as bool?;

        /// <summary>
        /// The text of a string, else the value written as JSON.
        /// </summary>
        public string ValueString => String ?? ToString();

        public static Value Parse(string text)
        {
            var buffer = new JSonBuffer();
            Syntax.Parser.Parse(Table.JsonTable, (uint)Table.TD.json_text, text, buffer);
            return buffer.PopValue();
        }

        public override string ToString()
        {
            return Writer.GetString(this);
        }
    }
}
