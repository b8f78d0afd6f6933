// Stand-in for Mono.Android's Android.Text(.Style/.Method): HTML read into text with bold/italic spans, spannable strings.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0
    }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        readonly List<(Java.Lang.Object What, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(Java.Lang.ICharSequence source)
        {
            text = source?.ToString() ?? string.Empty;
            if (source is SpannableString other)
            {
                spans.AddRange(other.spans);
            }
        }

        internal SpannableString(string text)
        {
            this.text = text;
        }

        public int Length() => text.Length;

        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type) =>
            spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.Type.IsInstanceOfType(s.What))).Select(s => s.What).ToArray();

        public int GetSpanStart(Java.Lang.Object what) => spans.FindIndex(s => s.What == what) is int i && i >= 0 ? spans[i].Start : -1;

        public int GetSpanEnd(Java.Lang.Object what) => spans.FindIndex(s => s.What == what) is int i && i >= 0 ? spans[i].End : -1;

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            spans.RemoveAll(s => s.What == what);
            spans.Add((what, start, end));
        }

        public override string ToString() => text;
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var sb = new StringBuilder();
            var open = new List<(string Tag, int Start)>();
            var spans = new List<(Java.Lang.Object, int, int)>();
            foreach (Match m in Regex.Matches(source ?? string.Empty, @"<(/?)(\w+)[^>]*>|[^<]+|<"))
            {
                if (!m.Groups[2].Success)
                {
                    sb.Append(Regex.Replace(WebUtility.HtmlDecode(m.Value), @"\s+", " "));
                    continue;
                }
                var tag = m.Groups[2].Value.ToLowerInvariant();
                var closing = m.Groups[1].Value == "/";
                if (tag == "br" || ((tag == "p" || tag == "div") && sb.Length > 0 && sb[sb.Length - 1] != '\n'))
                {
                    sb.Append(tag == "br" ? "\n" : "\n\n");
                }
                // Only b, strong, i and em become spans. Android's Html.fromHtml also turns tags
                // such as a, u and font into spans, for example a URLSpan for a link, while this
                // stub keeps just their text.
                var style = tag == "b" || tag == "strong" ? TypefaceStyle.Bold : tag == "i" || tag == "em" ? TypefaceStyle.Italic : TypefaceStyle.Normal;
                if (style == TypefaceStyle.Normal)
                {
                    continue;
                }
                if (!closing)
                {
                    open.Add((tag, sb.Length));
                }
                else if (open.FindLastIndex(o => o.Tag == tag) is int i && i >= 0)
                {
                    spans.Add((new Style.StyleSpan(style), open[i].Start, sb.Length));
                    open.RemoveAt(i);
                }
            }
            var result = new SpannableString(sb.ToString());
            foreach (var (what, start, end) in spans)
            {
                result.SetSpan(what, start, end, SpanTypes.ExclusiveExclusive);
            }
            return result;
        }
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(TypefaceStyle style)
        {
            Style = style;
        }

        public TypefaceStyle Style { get; }
    }

    public class TypefaceSpan : Java.Lang.Object
    {
        public TypefaceSpan(string family)
        {
            Family = family;
        }

        public string Family { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject
    {
    }

    public sealed class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
