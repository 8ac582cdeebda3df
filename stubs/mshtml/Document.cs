// Stand-in for the MSHTML interop assembly (namespace mshtml): an HTML document (HTMLDocument with
// IHTMLDocument2/IHTMLDocument3), its elements (IHTMLElement, IHTMLImgElement) and element
// collections (IHTMLElementCollection), as a plain in-memory document model: write/close parse
// HTML, outerHTML/innerHTML read and replace parts of it, and execCommand("InsertImage") inserts an
// image at the insertion point (the end of the body unless moved).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mshtml
{
    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }
        /// <summary>By number (0-based) or by id/name.</summary>
        object item(object name = null, object index = null);
    }

    public interface IHTMLElement
    {
        string tagName { get; }
        string id { get; set; }
        string className { get; set; }
        string innerHTML { get; set; }
        /// <summary>The element as HTML; setting it replaces the element (an empty string removes it).</summary>
        string outerHTML { get; set; }
        string innerText { get; set; }
        IHTMLElement parentElement { get; }
        /// <summary>The element's child elements (an IHTMLElementCollection).</summary>
        object children { get; }
        /// <summary>Every element under this one (an IHTMLElementCollection).</summary>
        object all { get; }
        object getAttribute(string strAttributeName, int lFlags = 0);
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
        bool removeAttribute(string strAttributeName, int lFlags = 1);
    }

    public interface IHTMLImgElement
    {
        string src { get; set; }
        string alt { get; set; }
    }

    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
        /// <summary>The img elements, in document order (an IHTMLElementCollection).</summary>
        IHTMLElementCollection images { get; }
        IHTMLElementCollection all { get; }
        IHTMLElementCollection links { get; }
        string title { get; set; }
        /// <summary>"On" when the document is edited; kept as set.</summary>
        string designMode { get; set; }
        IHTMLElement createElement(string eTag);
        /// <summary>Adds HTML text; close() parses everything written as the new document.</summary>
        void write(params object[] psarray);
        void close();
        /// <summary>Runs an editing command ("InsertImage" with the image path as value); false when it is not supported.</summary>
        bool execCommand(string cmdID, bool showUI = false, object value = null);
    }

    public interface IHTMLDocument3
    {
        IHTMLElement documentElement { get; }
        IHTMLElement getElementById(string v);
        IHTMLElementCollection getElementsByTagName(string v);
    }

    public class HTMLDocument : IHTMLDocument2, IHTMLDocument3
    {
        readonly object sync = new object();
        readonly StringBuilder written = new StringBuilder();
        HtmlElement root;
        HtmlElement caretParent;
        int caretIndex = -1;

        public HTMLDocument() { Load("<html><head></head><body></body></html>"); }

        void Load(string html)
        {
            root = HtmlElement.Parse(html);
            var body = Find(root, "body");
            if (body == null)
            {
                var htmlElement = Find(root, "html");
                body = new HtmlElement("body");
                if (htmlElement == null)
                {
                    htmlElement = new HtmlElement("html");
                    foreach (var node in root.Children.ToList()) body.Append(node);
                    htmlElement.Append(body);
                    root.Append(htmlElement);
                }
                else
                {
                    foreach (var node in htmlElement.Children.Where(n => !(n is HtmlElement && ((HtmlElement)n).Tag == "head")).ToList()) body.Append(node);
                    htmlElement.Append(body);
                }
            }
            caretParent = body;
            caretIndex = -1;
        }

        static HtmlElement Find(HtmlElement from, string tag)
        {
            return from.Descendants().FirstOrDefault(e => e.Tag == tag);
        }

        public IHTMLElement body { get { lock (sync) return Find(root, "body"); } }
        public IHTMLElement documentElement { get { lock (sync) return Find(root, "html"); } }
        public IHTMLElementCollection images { get { lock (sync) return new HtmlElementCollection(root.Descendants().Where(e => e.Tag == "img")); } }
        public IHTMLElementCollection all { get { lock (sync) return new HtmlElementCollection(root.Descendants()); } }
        public IHTMLElementCollection links { get { lock (sync) return new HtmlElementCollection(root.Descendants().Where(e => e.Tag == "a" && e.GetAttribute("href") != null)); } }
        public string designMode { get; set; } = "Inherit";

        public string title
        {
            get { lock (sync) { var t = Find(root, "title"); return t == null ? "" : t.innerText; } }
            set
            {
                lock (sync)
                {
                    var t = Find(root, "title");
                    if (t == null)
                    {
                        var head = Find(root, "head");
                        if (head == null) return;
                        t = new HtmlElement("title");
                        head.Append(t);
                    }
                    t.innerText = value;
                }
            }
        }

        public IHTMLElement createElement(string eTag) { return new HtmlElement(eTag.ToLowerInvariant()); }

        public IHTMLElement getElementById(string v)
        {
            lock (sync) return root.Descendants().FirstOrDefault(e => string.Equals(e.GetAttribute("id"), v, StringComparison.OrdinalIgnoreCase));
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            lock (sync) return new HtmlElementCollection(root.Descendants().Where(e => v == "*" || string.Equals(e.Tag, v, StringComparison.OrdinalIgnoreCase)));
        }

        public void write(params object[] psarray)
        {
            lock (sync)
            {
                foreach (var part in psarray) written.Append(part);
            }
        }

        public void close()
        {
            lock (sync)
            {
                Load(written.ToString());
                written.Clear();
            }
        }

        /// <summary>Puts the insertion point inside element, after its child number index (-1: at its end).</summary>
        public void MoveInsertionPoint(IHTMLElement element, int index = -1)
        {
            lock (sync)
            {
                caretParent = (HtmlElement)element;
                caretIndex = index;
            }
        }

        public bool execCommand(string cmdID, bool showUI = false, object value = null)
        {
            switch ((cmdID ?? "").ToLowerInvariant())
            {
                case "insertimage":
                    var image = new HtmlElement("img");
                    image.SetAttribute("src", Convert.ToString(value));
                    Insert(image);
                    return true;
                case "inserthorizontalrule":
                    Insert(new HtmlElement("hr"));
                    return true;
                default:
                    return false;
            }
        }

        void Insert(HtmlElement element)
        {
            lock (sync)
            {
                if (caretParent == null || !root.Descendants().Contains(caretParent)) { caretParent = Find(root, "body"); caretIndex = -1; }
                if (caretIndex < 0 || caretIndex > caretParent.Children.Count) caretParent.Append(element);
                else caretParent.Insert(caretIndex++, element);
            }
        }
    }

    internal class HtmlElementCollection : IHTMLElementCollection
    {
        readonly List<HtmlElement> list;
        public HtmlElementCollection(IEnumerable<HtmlElement> elements) { list = elements.ToList(); }

        public int length { get { return list.Count; } }

        public object item(object name = null, object index = null)
        {
            if (name is int) return (int)name >= 0 && (int)name < list.Count ? list[(int)name] : null;
            var key = name as string;
            if (key == null) return null;
            return list.FirstOrDefault(e => e.GetAttribute("id") == key || e.GetAttribute("name") == key);
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }
}
