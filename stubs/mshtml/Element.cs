// Stand-in for the MSHTML element objects (namespace mshtml): an element of the stand-in's plain
// HTML document model, with a small HTML parser and writer (tags, attributes, text, comments, void
// elements, script/style text kept as written).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mshtml
{
    internal abstract class HtmlNode
    {
        public HtmlElement Parent;
        public abstract void Write(StringBuilder sb);
    }

    /// <summary>Text, a comment or a doctype, kept as written.</summary>
    internal class HtmlRaw : HtmlNode
    {
        public string Text;
        public HtmlRaw(string text) { Text = text; }
        public override void Write(StringBuilder sb) { sb.Append(Text); }
    }

    internal class HtmlElement : HtmlNode, IHTMLElement
    {
        static readonly HashSet<string> VoidTags = new HashSet<string> { "area", "base", "br", "col", "hr", "img", "input", "link", "meta", "param", "source", "wbr" };
        static readonly HashSet<string> RawTextTags = new HashSet<string> { "script", "style" };

        public readonly string Tag;
        readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
        public readonly List<HtmlNode> Children = new List<HtmlNode>();

        public HtmlElement(string tag) { Tag = tag; }

        public IEnumerable<HtmlElement> Descendants()
        {
            foreach (var child in Children.OfType<HtmlElement>().ToList())
            {
                yield return child;
                foreach (var d in child.Descendants()) yield return d;
            }
        }

        public void Append(HtmlNode node)
        {
            if (node.Parent != null) node.Parent.Children.Remove(node);
            node.Parent = this;
            Children.Add(node);
        }

        public void Insert(int index, HtmlNode node)
        {
            if (node.Parent != null) node.Parent.Children.Remove(node);
            node.Parent = this;
            Children.Insert(index, node);
        }

        public string GetAttribute(string name)
        {
            foreach (var a in attributes) if (string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase)) return a.Value;
            return null;
        }

        public void SetAttribute(string name, string value)
        {
            int i = attributes.FindIndex(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) attributes[i] = new KeyValuePair<string, string>(attributes[i].Key, value);
            else attributes.Add(new KeyValuePair<string, string>(name, value));
        }

        public override void Write(StringBuilder sb)
        {
            if (Tag == "#root") { WriteChildren(sb); return; }
            sb.Append('<').Append(Tag.ToUpperInvariant());
            foreach (var a in attributes)
            {
                sb.Append(' ').Append(a.Key);
                if (a.Value != null) sb.Append("=\"").Append(a.Value.Replace("\"", "&quot;")).Append('"');
            }
            sb.Append('>');
            if (VoidTags.Contains(Tag)) return;
            WriteChildren(sb);
            sb.Append("</").Append(Tag.ToUpperInvariant()).Append('>');
        }

        void WriteChildren(StringBuilder sb)
        {
            foreach (var child in Children) child.Write(sb);
        }

        // IHTMLElement

        public string tagName { get { return Tag.ToUpperInvariant(); } }
        public IHTMLElement parentElement { get { return Parent == null || Parent.Tag == "#root" ? null : Parent; } }

        public string innerHTML
        {
            get { var sb = new StringBuilder(); WriteChildren(sb); return sb.ToString(); }
            set
            {
                foreach (var child in Children) child.Parent = null;
                Children.Clear();
                foreach (var node in Parse(value ?? "").Children.ToList()) Append(node);
            }
        }

        public string outerHTML
        {
            get { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }
            set
            {
                var parent = Parent;
                if (parent == null) return;
                int index = parent.Children.IndexOf(this);
                parent.Children.RemoveAt(index);
                Parent = null;
                foreach (var node in Parse(value ?? "").Children.ToList()) parent.Insert(index++, node);
            }
        }

        /// <summary>
        /// The lFlags argument is ignored here, so the name always matches case-insensitively and
        /// the stored string (or null) comes back. In MSHTML, a flag of 1 asks for a case-sensitive
        /// match, and other flags ask for the value as a string or as a full URL.
        /// </summary>
        public object getAttribute(string strAttributeName, int lFlags = 0) { return GetAttribute(strAttributeName); }
        /// <summary>
        /// The lFlags argument is ignored here, so the name always matches case-insensitively. In
        /// MSHTML, a flag of 1, which is the default, makes the match case-sensitive.
        /// </summary>
        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1) { SetAttribute(strAttributeName, Convert.ToString(AttributeValue)); }

        /// <summary>Parses HTML into the children of a "#root" element.</summary>
        public static HtmlElement Parse(string html)
        {
            var root = new HtmlElement("#root");
            var open = new Stack<HtmlElement>();
            open.Push(root);
            int i = 0;
            while (i < html.Length)
            {
                int lt = html.IndexOf('<', i);
                if (lt < 0) lt = html.Length;
                if (lt > i) open.Peek().Append(new HtmlRaw(html.Substring(i, lt - i)));
                i = lt;
                if (i >= html.Length) break;
                if (string.CompareOrdinal(html, i, "<!--", 0, 4) == 0)
                {
                    int end = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                    end = end < 0 ? html.Length : end + 3;
                    open.Peek().Append(new HtmlRaw(html.Substring(i, end - i)));
                    i = end;
                    continue;
                }
                int gt = html.IndexOf('>', i);
                if (gt < 0)
                {
                    open.Peek().Append(new HtmlRaw(html.Substring(i)));
                    break;
                }
                string inside = html.Substring(i + 1, gt - i - 1);
                i = gt + 1;
                if (inside.StartsWith("!") || inside.StartsWith("?"))
                {
                    open.Peek().Append(new HtmlRaw("<" + inside + ">"));
                }
                else if (inside.StartsWith("/"))
                {
                    var tag = inside.Substring(1).Trim().ToLowerInvariant();
                    if (open.Any(e => e.Tag == tag))
                    {
                        while (open.Peek().Tag != tag) open.Pop();
                        open.Pop();
                    }
                }
                else
                {
                    bool selfClosing = inside.EndsWith("/");
                    if (selfClosing) inside = inside.Substring(0, inside.Length - 1);
                    var element = ParseTag(inside);
                    open.Peek().Append(element);
                    if (RawTextTags.Contains(element.Tag))
                    {
                        int close = html.IndexOf("</" + element.Tag, i, StringComparison.OrdinalIgnoreCase);
                        if (close < 0) close = html.Length;
                        if (close > i) element.Append(new HtmlRaw(html.Substring(i, close - i)));
                        int closeEnd = close < html.Length ? html.IndexOf('>', close) : -1;
                        i = closeEnd < 0 ? html.Length : closeEnd + 1;
                    }
                    else if (!selfClosing && !VoidTags.Contains(element.Tag))
                    {
                        // Only an explicit end tag pops an element, so no end tag is ever implied
                        // here. MSHTML closes an open p or li when another one starts, but here
                        // "<p>a<p>b" nests the second paragraph inside the first.
                        open.Push(element);
                    }
                }
            }
            return root;
        }

        static HtmlElement ParseTag(string inside)
        {
            int i = 0;
            while (i < inside.Length && !char.IsWhiteSpace(inside[i])) i++;
            var element = new HtmlElement(inside.Substring(0, i).ToLowerInvariant());
            while (i < inside.Length)
            {
                while (i < inside.Length && char.IsWhiteSpace(inside[i])) i++;
                int start = i;
                while (i < inside.Length && !char.IsWhiteSpace(inside[i]) && inside[i] != '=') i++;
                if (i == start) { i++; continue; }
                var name = inside.Substring(start, i - start);
                while (i < inside.Length && char.IsWhiteSpace(inside[i])) i++;
                string value = null;
                if (i < inside.Length && inside[i] == '=')
                {
                    i++;
                    while (i < inside.Length && char.IsWhiteSpace(inside[i])) i++;
                    if (i < inside.Length && (inside[i] == '"' || inside[i] == '\''))
                    {
                        char quote = inside[i];
                        int end = inside.IndexOf(quote, i + 1);
                        if (end < 0) end = inside.Length;
                        value = inside.Substring(i + 1, end - i - 1).Replace("&quot;", "\"");
                        i = end + 1;
                    }
                    else
                    {
                        start = i;
                        while (i < inside.Length && !char.IsWhiteSpace(inside[i])) i++;
                        value = inside.Substring(start, i - start);
                    }
                }
                element.attributes.Add(new KeyValuePair<string, string>(name, value));
            }
            return element;
        }
    }
}
