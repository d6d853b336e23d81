// Stand-in for the iOS SDK (Foundation attributed strings) on Linux: keeps text and attribute runs; renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using UIKit;

namespace Foundation
{
    /// <summary>Kind of document read into an attributed string.</summary>
    public enum NSDocumentType
    {
        Unknown = -1,
        HTML = 3,
    }

    /// <summary>Options for reading a document into an attributed string.</summary>
    public class NSAttributedStringDocumentAttributes
    {
        public NSDocumentType DocumentType { get; set; } = NSDocumentType.Unknown;
    }

    /// <summary>Options of NSAttributedString.EnumerateAttribute.</summary>
    [Flags]
    public enum NSAttributedStringEnumeration : ulong
    {
        LongestEffectiveRangeNotRequired = 1 << 20,
    }

    /// <summary>Called for each range of one attribute's value.</summary>
    public delegate void NSAttributedRangeCallback(NSObject value, NSRange range, ref bool stop);

    /// <summary>Text with runs of attributes.</summary>
    public class NSAttributedString : NSObject
    {
        private protected sealed class Run
        {
            public int Length;
            public Dictionary<NSString, NSObject> Attributes;
        }

        private protected string _text = "";
        private protected List<Run> _runs = new List<Run>();

        public NSAttributedString() { }

        public NSAttributedString(string str)
        {
            SetText(str ?? throw new ArgumentNullException(nameof(str)), new Dictionary<NSString, NSObject>());
        }

        /// <summary>Reads the data's text (encoding told by its byte order mark, else UTF-8); HTML gives font runs.</summary>
        public NSAttributedString(NSData data, NSAttributedStringDocumentAttributes options, ref NSError error)
        {
            var text = new StreamReader(new MemoryStream(data.Bytes), Encoding.UTF8, true).ReadToEnd();
            // Foundation imports HTML through WebKit, with layout and CSS. This stub keeps only
            // the text and its bold or italic runs, so br and p tags give no line breaks and
            // whitespace is not collapsed as HTML would collapse it; the error argument is never
            // set here.
            if (options?.DocumentType == NSDocumentType.HTML)
                ReadHtml(text);
            else
                SetText(text, new Dictionary<NSString, NSObject>());
        }

        public string Value => _text;

        /// <summary>The attribute's value at the location, and the range of the run holding it.</summary>
        public NSObject GetAttribute(NSString attribute, nint location, out NSRange effectiveRange)
        {
            CheckRange(new NSRange(location, 1));
            var start = 0;
            foreach (var run in _runs)
            {
                if (location < start + run.Length)
                {
                    effectiveRange = new NSRange(start, run.Length);
                    return run.Attributes.GetValueOrDefault(attribute);
                }
                start += run.Length;
            }
            throw new InvalidOperationException();
        }

        public nint Length => _text.Length;

        public NSObject MutableCopy() => new NSMutableAttributedString(this);

        /// <summary>Calls back for each run's value of the attribute within the range, joining equal neighbours unless told not to.</summary>
        public void EnumerateAttribute(NSString attributeName, NSRange inRange, NSAttributedStringEnumeration options, NSAttributedRangeCallback callback)
        {
            CheckRange(inRange);
            var parts = new List<(NSObject Value, int Start, int Length)>();
            int position = 0, end = (int)(inRange.Location + inRange.Length);
            foreach (var run in _runs)
            {
                int start = Math.Max(position, (int)inRange.Location), stop = Math.Min(position + run.Length, end);
                position += run.Length;
                if (start >= stop)
                    continue;
                var value = run.Attributes.GetValueOrDefault(attributeName);
                var last = parts.Count - 1;
                if (!options.HasFlag(NSAttributedStringEnumeration.LongestEffectiveRangeNotRequired) && last >= 0 && Equals(parts[last].Value, value))
                    parts[last] = (value, parts[last].Start, parts[last].Length + stop - start);
                else
                    parts.Add((value, start, stop - start));
            }
            var stopped = false;
            // Parts are always visited front to back. Foundation's Reverse enumeration option has
            // no member in this stub's enumeration.
            foreach (var part in parts)
            {
                callback(part.Value, new NSRange(part.Start, part.Length), ref stopped);
                if (stopped)
                    break;
            }
        }

        public override string ToString() => _text;

        private protected void CheckRange(NSRange range)
        {
            if (range.Location < 0 || range.Length < 0 || range.Location + range.Length > _text.Length)
                throw new ArgumentOutOfRangeException(nameof(range), $"Range {{{range.Location}, {range.Length}}} out of bounds; string length {_text.Length}");
        }

        private protected void SetText(string text, Dictionary<NSString, NSObject> attributes)
        {
            _text = text;
            _runs = text.Length == 0 ? new List<Run>() : new List<Run> { new Run { Length = text.Length, Attributes = attributes } };
        }

        private protected void CopyFrom(NSAttributedString other)
        {
            _text = other._text;
            _runs = other._runs.Select(r => new Run { Length = r.Length, Attributes = new Dictionary<NSString, NSObject>(r.Attributes) }).ToList();
        }

        /// <summary>Text outside tags, entities decoded, in Times New Roman 12; b/strong bold, i/em italic; head, title, style and script unseen.</summary>
        private void ReadHtml(string html)
        {
            int bold = 0, italic = 0, hidden = 0;
            var text = new StringBuilder();
            foreach (Match m in Regex.Matches(html, @"<!--.*?-->|<(/?)\s*([a-zA-Z][a-zA-Z0-9]*)[^>]*>|[^<]+|<", RegexOptions.Singleline))
            {
                if (m.Value.StartsWith("<!--"))
                    continue;
                if (!m.Groups[2].Success)
                {
                    if (hidden > 0)
                        continue;
                    var piece = WebUtility.HtmlDecode(m.Value);
                    var traits = (bold > 0 ? UIFontDescriptorSymbolicTraits.Bold : 0) | (italic > 0 ? UIFontDescriptorSymbolicTraits.Italic : 0);
                    var lastFont = _runs.Count > 0 ? (UIFont)_runs[^1].Attributes[UIStringAttributeKey.Font] : null;
                    if (lastFont != null && lastFont.FontDescriptor.SymbolicTraits == traits)
                        _runs[^1].Length += piece.Length;
                    else if (piece.Length > 0)
                        _runs.Add(new Run { Length = piece.Length, Attributes = new Dictionary<NSString, NSObject> { [UIStringAttributeKey.Font] = UIFont.FromDescriptor(new UIFontDescriptor("Times New Roman", traits), 12) } });
                    text.Append(piece);
                    continue;
                }
                var step = m.Groups[1].Value == "/" ? -1 : 1;
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    case "b": case "strong": bold = Math.Max(0, bold + step); break;
                    case "i": case "em": italic = Math.Max(0, italic + step); break;
                    case "head": case "title": case "style": case "script": hidden = Math.Max(0, hidden + step); break;
                }
            }
            _text = text.ToString();
        }
    }

    /// <summary>Attributed text that can change.</summary>
    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(NSAttributedString other)
        {
            CopyFrom(other);
        }

        public NSMutableAttributedString(string str, UIStringAttributes attributes)
        {
            SetText(str ?? throw new ArgumentNullException(nameof(str)), attributes?.Dictionary ?? new Dictionary<NSString, NSObject>());
        }

        /// <summary>The characters, whose changes go to this string.</summary>
        public NSMutableString MutableString => new NSMutableString(this);

        /// <summary>Sets the attribute over the range, splitting runs at its ends.</summary>
        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
            CheckRange(range);
            int start = (int)range.Location, end = start + (int)range.Length, position = 0;
            var runs = new List<Run>();
            foreach (var run in _runs)
            {
                foreach (var (from, to) in new[] { (position, Math.Min(start, position + run.Length)), (Math.Max(start, position), Math.Min(end, position + run.Length)), (Math.Max(end, position), position + run.Length) })
                {
                    if (from >= to)
                        continue;
                    var attributes = new Dictionary<NSString, NSObject>(run.Attributes);
                    if (from >= start && to <= end)
                        attributes[attributeName] = value;
                    runs.Add(new Run { Length = to - from, Attributes = attributes });
                }
                position += run.Length;
            }
            _runs = runs;
        }

        /// <summary>Replaces all the text, keeping the first run's attributes over the new text.</summary>
        internal void ReplaceText(string text) => SetText(text, _runs.Count > 0 ? _runs[0].Attributes : new Dictionary<NSString, NSObject>());
    }

    /// <summary>A string that can change; here the characters of an NSMutableAttributedString.</summary>
    public class NSMutableString : NSString
    {
        private readonly NSMutableAttributedString _owner;

        internal NSMutableString(NSMutableAttributedString owner) : base("")
        {
            _owner = owner;
        }

        /// <summary>
        /// Only whole-text replacement is offered here, while Foundation's NSMutableString can also
        /// insert, append and replace ranges.
        /// </summary>
        public void SetString(NSString str) => _owner.ReplaceText(str.ToString());

        public override string ToString() => _owner.Value;
    }
}
