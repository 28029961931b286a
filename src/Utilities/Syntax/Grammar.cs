/*
 * A small grammar engine. A table is an array of rules; in a rule a uint names another rule by its
 * position, a char or a string is literal text (inside Alt a string is a set of chars), and NT
 * nodes join them. A node may start with a HandlerBuild: each successful match of that node gets
 * a new handler, which is told of every char of its match (Accept) and of the match's end
 * (Finish). Matching is ordered choice with greedy loops, and handlers run only for the matches
 * that make up the final parse.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Utilities.Syntax
{
    public enum Result
    {
        Accept,
        Reject,
        Finish
    }

    public interface IHandler
    {
        void Update(Buffer buffer, Result result, char ch);
    }

    public delegate IHandler HandlerBuild();

    public static class Make
    {
        public static IHandler Handler<T>() where T : IHandler, new()
        {
            return new T();
        }
    }

    /// <summary>
    /// Stack of text slots the handlers write to.
    /// </summary>
    public class Buffer
    {
        private readonly Stack<StringBuilder> Slots = new Stack<StringBuilder>();

        public void PushNew()
        {
            Slots.Push(new StringBuilder());
        }

        public void AddChar(char ch)
        {
            Slots.Peek().Append(ch);
        }

        public string Pop()
        {
            return Slots.Pop().ToString();
        }
    }

    public class NT
    {
        internal enum Kind { Seq, Alt, Loop, Range }

        internal Kind Type;
        internal HandlerBuild Handler;
        internal object[] Items;
        internal char From, To;

        private static NT Make(Kind kind, object[] items)
        {
            var nt = new NT { Type = kind, Items = items };
            if (items.Length > 0 && items[0] is HandlerBuild h)
            {
                nt.Handler = h;
                nt.Items = new object[items.Length - 1];
                Array.Copy(items, 1, nt.Items, 0, nt.Items.Length);
            }
            return nt;
        }

        public static NT Seq(params object[] items) => Make(Kind.Seq, items);

        public static NT Alt(params object[] items) => Make(Kind.Alt, items);

        /// <summary>
        /// Zero or more repeats of the items in sequence.
        /// </summary>
        public static NT Loop(params object[] items) => Make(Kind.Loop, items);

        public static NT Range(char from, char to) => new NT { Type = Kind.Range, From = from, To = to, Items = new object[0] };
    }

    public class Parser
    {
        private struct Span
        {
            public HandlerBuild Build;
            public int Start, End;
        }

        private readonly object[] Table;
        private readonly string Text;
        private readonly List<Span> Spans = new List<Span>();

        private Parser(object[] table, string text)
        {
            Table = table;
            Text = text;
        }

        /// <summary>
        /// Matches the whole text against the rule and runs the handlers of the parse on the
        /// buffer; FormatException when the text does not match.
        /// </summary>
        public static void Parse(object[] table, uint rule, string text, Buffer buffer)
        {
            var p = new Parser(table, text);
            int end = p.Match(rule, 0);
            if (end != text.Length)
                throw new FormatException("Syntax error at position " + Math.Max(end, 0));
            p.Run(buffer);
        }

        private int Match(object node, int pos)
        {
            switch (node)
            {
                case uint rule:
                    return Match(Table[rule], pos);
                case char ch:
                    return pos < Text.Length && Text[pos] == ch ? pos + 1 : -1;
                case string str:
                    return string.CompareOrdinal(Text, pos, str, 0, str.Length) == 0 && pos + str.Length <= Text.Length ? pos + str.Length : -1;
                case NT nt:
                    int mark = Spans.Count;
                    int end = MatchNT(nt, pos);
                    if (end < 0)
                        Spans.RemoveRange(mark, Spans.Count - mark);
                    else if (nt.Handler != null)
                        Spans.Add(new Span { Build = nt.Handler, Start = pos, End = end });
                    return end;
                default:
                    throw new ArgumentException("Unknown grammar item " + node);
            }
        }

        private int MatchNT(NT nt, int pos)
        {
            switch (nt.Type)
            {
                case NT.Kind.Range:
                    return pos < Text.Length && Text[pos] >= nt.From && Text[pos] <= nt.To ? pos + 1 : -1;
                case NT.Kind.Seq:
                    return MatchSeq(nt.Items, pos);
                case NT.Kind.Alt:
                    foreach (var item in nt.Items)
                    {
                        if (item is string set)
                        {
                            if (pos < Text.Length && set.IndexOf(Text[pos]) >= 0)
                                return pos + 1;
                            continue;
                        }
                        int mark = Spans.Count;
                        int end = Match(item, pos);
                        if (end >= 0)
                            return end;
                        Spans.RemoveRange(mark, Spans.Count - mark);
                    }
                    return -1;
                default:
                    while (true)
                    {
                        int mark = Spans.Count;
                        int end = MatchSeq(nt.Items, pos);
                        if (end <= pos)
                        {
                            Spans.RemoveRange(mark, Spans.Count - mark);
                            return pos;
                        }
                        pos = end;
                    }
            }
        }

        private int MatchSeq(object[] items, int pos)
        {
            foreach (var item in items)
            {
                pos = Match(item, pos);
                if (pos < 0)
                    return -1;
            }
            return pos;
        }

        /// <summary>
        /// Matches nest, so sorted by start and then by length (outer first) they open and close
        /// as a stack: each char goes to every open handler, outer first, and a handler finishes
        /// after its last char, inner first.
        /// </summary>
        private void Run(Buffer buffer)
        {
            Spans.Sort((a, b) => a.Start != b.Start ? a.Start.CompareTo(b.Start) : b.End.CompareTo(a.End));
            var open = new List<KeyValuePair<IHandler, int>>();
            int next = 0;
            for (int pos = 0; pos < Text.Length; pos++)
            {
                for (; next < Spans.Count && Spans[next].Start == pos; next++)
                    if (Spans[next].End > pos)
                        open.Add(new KeyValuePair<IHandler, int>(Spans[next].Build(), Spans[next].End));
                foreach (var h in open)
                    h.Key.Update(buffer, Result.Accept, Text[pos]);
                while (open.Count > 0 && open[open.Count - 1].Value == pos + 1)
                {
                    open[open.Count - 1].Key.Update(buffer, Result.Finish, Text[pos]);
                    open.RemoveAt(open.Count - 1);
                }
            }
        }
    }
}
