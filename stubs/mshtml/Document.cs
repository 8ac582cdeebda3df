// Stand-in for the MSHTML interop assembly (namespace mshtml): an HTML document (HTMLDocument,
// IHTMLDocument2), its elements (IHTMLElement) and element collections (IHTMLElementCollection), as
// a plain in-memory document model: write/close parse HTML, outerHTML/innerHTML read and replace
// parts of it, and execCommand("InsertImage") adds an image at the end of the body.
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
        string innerHTML { get; set; }
        /// <summary>The element as HTML; setting it replaces the element (an empty string removes it).</summary>
        string outerHTML { get; set; }
        IHTMLElement parentElement { get; }
        object getAttribute(string strAttributeName, int lFlags = 0);
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
    }

    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
        /// <summary>The img elements, in document order (an IHTMLElementCollection).</summary>
        IHTMLElementCollection images { get; }
        IHTMLElementCollection all { get; }
        /// <summary>"On" when the document is edited; kept as set.</summary>
        string designMode { get; set; }
        /// <summary>Adds HTML text; close() parses everything written as the new document.</summary>
        void write(params object[] psarray);
        void close();
        /// <summary>Runs an editing command ("InsertImage" with the image path as value); false when it is not supported.</summary>
        bool execCommand(string cmdID, bool showUI = false, object value = null);
    }

    public class HTMLDocument : IHTMLDocument2
    {
        readonly object sync = new object();
        readonly StringBuilder written = new StringBuilder();
        HtmlElement root;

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
        }

        static HtmlElement Find(HtmlElement from, string tag)
        {
            return from.Descendants().FirstOrDefault(e => e.Tag == tag);
        }

        public IHTMLElement body { get { lock (sync) return Find(root, "body"); } }
        public IHTMLElementCollection images { get { lock (sync) return new HtmlElementCollection(root.Descendants().Where(e => e.Tag == "img")); } }
        public IHTMLElementCollection all { get { lock (sync) return new HtmlElementCollection(root.Descendants()); } }
        public string designMode { get; set; } = "Inherit";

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

        public bool execCommand(string cmdID, bool showUI = false, object value = null)
        {
            switch ((cmdID ?? "").ToLowerInvariant())
            {
                case "insertimage":
                    var image = new HtmlElement("img");
                    image.SetAttribute("src", Convert.ToString(value));
                    lock (sync) Find(root, "body").Append(image);
                    return true;
                default:
                    return false;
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
