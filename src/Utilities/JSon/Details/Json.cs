/*
 * Implements a JSON reader and writer. Table.JsonTable is a grammar whose rules carry handler
 * types. The handlers' Update is called as characters are accepted, rejected or finished, and the
 * handlers build Value objects on a JSonBuffer. String and number handlers collect characters in a
 * text slot pushed on the buffer and pop it when their rule ends. Array and object handlers note
 * how many values were stacked when they started, and on finish fold every value pushed since into
 * one container. Writer walks a Value tree the other way, producing compact JSON with escapes from
 * the lists WriteEsc uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Utilities.Syntax;
using Buffer = Utilities.Syntax.Buffer;

namespace Utilities.JSon.Details
{
	internal static class Table
	{
		/// <summary>
		/// Each member sits in the same order as its entry in JsonTable, so a member cast to uint
		/// names the rule at that position; adding or reordering a member means moving its entry to
		/// match.
		/// </summary>
		public enum TD : uint
		{
			ws,
			beg_arr,
			beg_obj,
			end_arr,
			end_obj,
			sep_name,
			sep_val,
			false_v,
			true_v,
			null_v,
			arr_sep_val,
			arr_end_or_val,
			array_v,
			digit,
			digit19,
			minus,
			decim,
			digits,
			num_integer,
			frac,
			eE,
			min_plus,
			num_exp,
			number_v,
			hex_char,
			hex_string,
			unicode,
			esc_chars,
			escaped,
			unescaped,
			chars,
			quotes,
			string_v,
			member,
			member_list,
			object_v,
			value_v,
			json_text,
		};

		private static char nt(uint code)
		{
			return (char)code;
		}

		private static string WhiteSpaces = new string(new char[] { ' ', '\t', '\n', '\r' });
		private static string EscapedChars = new string(new char[] { '"', '\\', '/', 'b', 'f', 'n', 'r', 't' });

		/// <summary>
		/// Inside a rule, a uint refers to another rule by its TD position, while chars and strings
		/// are literal text; a leading HandlerBuild names the handler type that receives that
		/// rule's results.
		/// </summary>
		public static object[] JsonTable =
		{
			/*ws*/		NT.Loop(
							NT.Alt(WhiteSpaces)
						),
			/*beg_arr*/	NT.Seq(
							nt(91), (uint)TD.ws
						),
			/*beg_obj*/	NT.Seq(
							nt(123), (uint)TD.ws
						),
			/*end_arr*/	NT.Seq(
							nt(93), (uint)TD.ws
						),
			/*end_obj*/	NT.Seq(
							nt(125), (uint)TD.ws
						),
			/*sep_name*/NT.Seq(
							nt(58), (uint)TD.ws
						),
			/*sep_val*/	NT.Seq(
							nt(44), (uint)TD.ws
						),
			/*false_v*/	NT.Seq(
							new HandlerBuild(Make.Handler<FalseMake>),
							"false"
						),
			/*true_v*/	NT.Seq(
							new HandlerBuild(Make.Handler<TrueMake>),
							"true"
						),
			/*null_v*/	NT.Seq(
							new HandlerBuild(Make.Handler<NullMake>),
							"null"
						),
			/*arr_sep_val*/NT.Loop(
							NT.Seq((uint)TD.sep_val, (uint)TD.value_v, (uint)TD.ws)
						),
			/*arr_end_or_val*/	NT.Alt(
							(uint)TD.end_arr,		// zero elements
							NT.Seq((uint)TD.value_v, (uint)TD.ws, (uint)TD.arr_sep_val, (uint)TD.end_arr)	// single or multiple elements
						),
			/*array_v*/	NT.Seq(
							new HandlerBuild(Make.Handler<ArrayMake>),
							(uint)TD.beg_arr, (uint)TD.arr_end_or_val
						),
			/*digit*/	NT.Range('0', '9'),					// 0-9
			/*digit19*/	NT.Range('1', '9'),					// 1-9
			/*minus*/	NT.Alt('-', NT.Seq()),					// optional -
			/*decim*/	NT.Seq((uint)TD.digit19, NT.Loop((uint)TD.digits)),
			/*digits*/	NT.Seq((uint)TD.digit, NT.Loop((uint)TD.digits)),
			/*num_integer*/	NT.Alt('0', (uint)TD.decim),
			/*frac*/	NT.Loop(NT.Seq(nt(46), (uint)TD.digits)),	// .(0-9)(0-9)...(0-9)
			/*eE*/		NT.Alt('e', 'E'),
			/*min_plus*/	NT.Loop(NT.Alt('-', '+')),
			/*num_exp*/		NT.Loop(NT.Seq((uint)TD.eE, (uint)TD.min_plus, (uint)TD.digits)),
			/*number_v*/	NT.Seq(
							new HandlerBuild(Make.Handler<NumberMake>),
							(uint)TD.minus, (uint)TD.num_integer, (uint)TD.frac, (uint)TD.num_exp
						),
			/*hex_char*/	NT.Alt((uint)TD.digit, NT.Range('a', 'f'), NT.Range('A', 'F')),
			/*hex_string*/	NT.Seq(
							new HandlerBuild(Make.Handler<WriteHex>),
							(uint)TD.hex_char, (uint)TD.hex_char, (uint)TD.hex_char, (uint)TD.hex_char
						),
			/*unicode*/		NT.Seq(
							nt(117), (uint)TD.hex_string
						),
			/*esc_chars*/	NT.Alt(
							new HandlerBuild(Make.Handler<WriteEsc>),
							EscapedChars
						),
			/*escaped*/		NT.Seq(
							nt(92),	// backslash
							NT.Alt(
								(uint)TD.esc_chars,
								(uint)TD.unicode
							)
						),
			// Control characters (0-31), quotes and backslash are excluded
			/*unescaped*/	NT.Alt(
							new HandlerBuild(Make.Handler<WriteChar>),
							NT.Range(nt(93), nt(65535)),		// ']' to max
							NT.Range(nt(32), nt(33)),	// \s|!
							NT.Range(nt(35), nt(91))// #-[
						),

			/*chars*/	NT.Loop(
							NT.Alt((uint)TD.unescaped, (uint)TD.escaped)
						),
			/*quotes*/	nt(34),
			/*string_v*/ NT.Seq(
							new HandlerBuild(Make.Handler<StringMake>),
							(uint)TD.quotes, (uint)TD.chars, (uint)TD.quotes
						),
			/*member*/		NT.Seq(
							(uint)TD.string_v, (uint)TD.ws, (uint)TD.sep_name,
							(uint)TD.value_v
						),
			/*member_list*/ NT.Seq(
							(uint)TD.member, (uint)TD.ws,
							NT.Loop(
								NT.Seq((uint)TD.sep_val, (uint)TD.member, (uint)TD.ws)
							),
							(uint)TD.end_obj
						),
			/*object_v*/	NT.Seq(
							new HandlerBuild(Make.Handler<ObjectMake>),
							(uint)TD.beg_obj, NT.Alt((uint)TD.end_obj, (uint)TD.member_list)
						),

			/*value_v*/	NT.Alt(
							(uint)TD.false_v, (uint)TD.true_v, (uint)TD.null_v,
							(uint)TD.object_v, (uint)TD.array_v, (uint)TD.string_v,
							(uint)TD.number_v
						),
			/*json*/ NT.Seq(
							(uint)TD.ws, (uint)TD.value_v, (uint)TD.ws
						),
		};
	}

	internal class TrueMake : IHandler
	{
		public void Update(Buffer buffer, Result result, char ch)
		{
			if (result == Result.Finish)
				(buffer as JSonBuffer).PushValue(new Value(true));
		}
	}

	internal class FalseMake : IHandler
	{
		public void Update(Buffer buffer, Result result, char ch)
		{
			if (result == Result.Finish)
				(buffer as JSonBuffer).PushValue(new Value(false));
		}
	}

	internal class NullMake : IHandler
	{
		public void Update(Buffer buffer, Result result, char ch)
		{
			if (result == Result.Finish)
				(buffer as JSonBuffer).PushValue(new Value());
		}
	}

	/// <summary>
	/// Treats array elements as a slice of the value stack. The first Accept records where the
	/// slice starts, and on Finish the values from there to the top become one array; with two
	/// values already stacked, [1,2] records 2, its elements land at 2 and 3, and Finish replaces
	/// them with one array, leaving three values.
	/// </summary>
	internal class ArrayMake : IHandler
	{
		bool First = true;
		int Index;

		public void Update(Buffer buffer, Result result, char ch)
		{
			var b = buffer as JSonBuffer;
			if (First && result == Result.Accept)
			{
				First = false;
				Index = b.Values.Count;
			}
			else if (result == Result.Finish)
			{
				List<Value> list = new List<Value>();
				for (int i = Index; i < b.Values.Count; i++)
				{
					list.Add(b.Values[i]);
				}
				try
				{
					b.Values.RemoveRange(Index, b.Values.Count - Index);
				}
				catch (System.ArgumentException)
				{
				}

				b.PushValue(new Value(list));
			}
		}
	}

	/// <summary>
	/// Gathers the number's characters in a new text slot, drops the slot on Reject, and on Finish
	/// stores the text as a long when Int32.Parse accepts it, else as a double parsed with the
	/// invariant culture; so 42 gives 42L while 1.5, 1e3 and 3000000000 become doubles.
	/// </summary>
	internal class NumberMake : IHandler
	{
		bool First = true;

		public void Update(Buffer buffer, Result result, char ch)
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
			else if (result == Result.Reject)
			{
				buffer.Pop();
			}
			else if (result == Result.Finish)
			{
				var b = buffer as JSonBuffer;
				var str = buffer.Pop();
				var v = ParseInt(str);
				if (v.HasValue)
					b.PushValue(new Value((long)v.Value));
				else
					b.PushValue(new Value(Double.Parse(str, CultureInfo.InvariantCulture)));
			}
		}

		int? ParseInt(string str)
		{
			try { return Int32.Parse(str, CultureInfo.InvariantCulture); }
			catch(System.FormatException) {}
			catch(System.OverflowException) {}
			return null;
		}
	}

	internal class WriteHex : IHandler
	{
		string Str = string.Empty;

		public void Update(Buffer buffer, Result result, char ch)
		{
			if (result == Result.Accept)
				Str += ch.ToString();
			if (result == Result.Finish)
			{
				int i = System.Int32.Parse(Str, NumberStyles.HexNumber);
				buffer.AddChar((char)i);
			}
		}
	}

	/// <summary>
	/// Maps the character after a backslash to the one it stands for through two lists matched by
	/// position, so n becomes a line feed; ToEscape reads the same lists the other way for Writer,
	/// and both return the zero character when there is no mapping.
	/// </summary>
	internal class WriteEsc : IHandler
	{
		static readonly string esc_char_list	= new string(new char[] {'"', '\\', '/', 'b', 'f', 'n', 'r', 't'});
		static readonly string esc_value_list	= new string(new char[] {'"', '\\', '/', '\b', '\f', '\n', '\r', '\t'});

		public void Update(Buffer buffer, Result result, char ch)
		{
			if (result == Result.Accept)
			{
				char v = ToValue(ch);
				if (v != 0)
					buffer.AddChar(v);
			}
		}

		public static char ToValue(char ch)
		{
			var i = esc_char_list.IndexOf(ch);
			if (i >= 0)
				return esc_value_list[i];
			return '\0';
		}

		public static char ToEscape(char ch)
		{
			var i = esc_value_list.IndexOf(ch);
			if (i >= 0)
				return esc_char_list[i];
			return '\0';
		}
	}

	internal class WriteChar : IHandler
	{
		public void Update(Buffer buffer, Result result, char ch)
		{
			if (result == Result.Accept)
				buffer.AddChar(ch);
		}
	}

	/// <summary>
	/// Opens a text slot on its first call, which the character, escape and hex handlers append to;
	/// Finish turns the slot into a string value on the value stack, and Reject discards it.
	/// </summary>
	internal class StringMake : IHandler
	{
		bool Created = false;

		public void Update(Buffer buffer, Result result, char ch)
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
			else if (result == Result.Reject)
				buffer.Pop();
		}
	}

	/// <summary>
	/// Like ArrayMake, notes the stack height at the first Accept; on Finish it pops value then
	/// key, because each member pushes its name string before its value, until that height is
	/// restored.
	/// </summary>
	internal class ObjectMake : IHandler
	{
		bool First = true;
		int Index;

		public void Update(Buffer buffer, Result result, char ch)
		{
			var b = buffer as JSonBuffer;
			if (First && result == Result.Accept)
			{
				First = false;
				Index = b.Values.Count;
			}
			else if (result == Result.Finish)
			{
				var dict = new Dictionary<string, Value>();
				while (b.Values.Count > Index)
				{
					var val = b.PopValue();
					var key = b.PopValue();
					// Pairs come off in reverse text order, so for a duplicate key the value
					// assigned last, the one first in the text, is kept.
					dict[key.String] = val;
				}
				b.PushValue(new Value(dict));
			}
		}
	}

	internal class Writer : IDisposable
	{
		readonly StringWriter w;
		readonly StringBuilder Builder = new StringBuilder();

		private Writer()
		{
			w = new StringWriter(Builder);
		}

		void Write(Value val)
		{
			if (val.IsNull)
				w.Write("null");
			else
			{
				string str		= val.String;
				var dict		= val.Obj;
				var array		= val.Array;
				long? v_long	= val.Int64;
				double? v_double= val.Double;
				bool? v_bool	= val.Bool;
				ulong? v_ulong	= val.ULong;

				// The first non-null view decides the output, checked as string, object, array,
				// unsigned, signed, double, then bool.
				if (str != null)
					Write(str);
				else if (dict != null)
					Write(dict);
				else if (array != null)
					Write(array);
				else if (v_ulong != null)
					w.Write(v_ulong.Value.ToString());
				else if (v_long != null)
					w.Write(v_long.Value.ToString(CultureInfo.InvariantCulture));
				else if (v_double != null)
				{
					// R with the invariant culture gives the JSON text a '.' decimal point, an ASCII
					// minus and every digit needed to read the same value back.
					w.Write(v_double.Value.ToString("R", CultureInfo.InvariantCulture));
				}
				else if (v_bool != null)
					w.Write(v_bool.Value ? "true" : "false");
			}
		}

		void Write(string str)
		{
			w.Write('\"');
			foreach (var ch in str)
			{
				// Every character WriteEsc can escape lies in this range, so only these are looked
				// up; a tab becomes a backslash and t, other control characters become \u00XX, and
				// all other characters are copied unchanged.
				if (ch >= '\b' && ch <= '\\')
				{
					char c = WriteEsc.ToEscape(ch);
					if (c > '\0')
					{
						w.Write('\\');
						w.Write(c);
						continue;
					}
				}
				if (ch < ' ')
					w.Write("\\u{0:x4}", (int)ch);
				else
					w.Write(ch);
			}
			w.Write('\"');
		}

		void Write(Dictionary<string, Value> obj)
		{
			bool comma = false;
			w.Write('{');
			foreach (var item in obj)
			{
				if (comma)
					w.Write(',');
				Write(item.Key);
				w.Write(':');
				Write(item.Value);
				comma = true;
			}
			w.Write('}');
		}

		void Write(IEnumerable<Value> arr)
		{
			bool comma = false;
			w.Write('[');
			foreach (var value in arr)
			{
				if (comma)
					w.Write(',');
				Write(value);
				comma = true;
			}
			w.Write(']');
		}

		string Read()
		{
			return Builder.ToString();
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
			w.Dispose();
		}
	}
}
