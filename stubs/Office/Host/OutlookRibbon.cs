// Stand-in for Office's ribbon engine in the stand-in Outlook (Stubs.Office.OutlookRibbon): it asks
// the add-in's IRibbonExtensibility for the customUI of a ribbon id, calls its onLoad with an
// IRibbonUI, and calls the callbacks the XML names for a control (onAction, getVisible, getEnabled,
// getLabel, getImage, getPressed, getText, onChange) by name, as Office does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace Stubs.Office
{
    public class OutlookRibbon
    {
        public const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";
        public const string ContactRibbonId = "Microsoft.Outlook.Contact";
        public const string MailComposeRibbonId = "Microsoft.Outlook.Mail.Compose";
        public const string MailReadRibbonId = "Microsoft.Outlook.Mail.Read";

        readonly OutlookHost host;
        readonly Dictionary<string, XDocument> documents = new Dictionary<string, XDocument>();
        readonly List<string> invalidated = new List<string>();
        readonly HostRibbonUI ui;

        internal OutlookRibbon(OutlookHost host)
        {
            this.host = host;
            ui = new HostRibbonUI(this);
        }

        /// <summary>The add-in's ribbon object (null when it has none).</summary>
        public IRibbonExtensibility Extensibility { get; private set; }

        /// <summary>The IRibbonUI handed to onLoad.</summary>
        public IRibbonUI RibbonUI { get { return ui; } }

        /// <summary>The controls invalidated so far ("*" for Invalidate()), oldest first.</summary>
        public IList<string> Invalidated { get { lock (invalidated) return invalidated.ToList(); } }

        internal void Attach(IRibbonExtensibility extensibility)
        {
            lock (documents)
            {
                Extensibility = extensibility;
                documents.Clear();
            }
        }

        /// <summary>The ribbon id Outlook uses for an inspector showing the item.</summary>
        public static string RibbonIdFor(object item)
        {
            if (item is ContactItem) return ContactRibbonId;
            var mail = item as MailItem;
            if (mail != null) return mail.Sent ? MailReadRibbonId : MailComposeRibbonId;
            return null;
        }

        internal void LoadFor(Inspector inspector)
        {
            var id = RibbonIdFor(inspector.CurrentItem);
            if (id != null) Load(id);
        }

        /// <summary>
        /// Asks the add-in for the customUI of the ribbon id once (as Office does when the first window
        /// of that kind opens) and calls its onLoad; returns the XML (null when the add-in gives none).
        /// </summary>
        public string Load(string ribbonId)
        {
            IRibbonExtensibility extensibility;
            lock (documents)
            {
                XDocument loaded;
                if (documents.TryGetValue(ribbonId, out loaded)) return loaded.ToString();
                extensibility = Extensibility;
            }
            if (extensibility == null) return null;
            var xml = extensibility.GetCustomUI(ribbonId);
            if (string.IsNullOrEmpty(xml)) return null;
            var document = XDocument.Parse(xml);
            lock (documents) documents[ribbonId] = document;
            var onLoad = (string)document.Root.Attribute("onLoad");
            if (onLoad != null) Invoke(onLoad, ui);
            return xml;
        }

        /// <summary>The ids of the controls of the loaded ribbons (of one ribbon id when given).</summary>
        public IList<string> ControlIds(string ribbonId = null)
        {
            lock (documents)
            {
                return documents.Where(d => ribbonId == null || d.Key == ribbonId)
                    .SelectMany(d => d.Value.Descendants())
                    .Select(e => (string)e.Attribute("id")).Where(id => id != null).ToList();
            }
        }

        /// <summary>Clicks a button (onAction(control)).</summary>
        public void Click(string controlId, object context = null) { Call(controlId, "onAction", context); }

        /// <summary>Presses or releases a toggle button (onAction(control, pressed)).</summary>
        public void Toggle(string controlId, bool pressed, object context = null) { Call(controlId, "onAction", context, pressed); }

        /// <summary>Enters text in a combo box or edit box (onChange(control, text)).</summary>
        public void Change(string controlId, string text, object context = null) { Call(controlId, "onChange", context, text); }

        public bool IsVisible(string controlId, object context = null) { return Flag(controlId, "visible", context); }
        public bool IsEnabled(string controlId, object context = null) { return Flag(controlId, "enabled", context); }
        public bool IsPressed(string controlId, object context = null) { return Flag(controlId, "pressed", context, false); }
        public string GetLabel(string controlId, object context = null) { return Text(controlId, "label", context); }
        public string GetText(string controlId, object context = null) { return Text(controlId, "text", context); }

        /// <summary>The control's image as getImage returns it (a Bitmap), or null when it has none.</summary>
        public object GetImage(string controlId, object context = null)
        {
            var control = Find(controlId);
            return control.Element.Attribute("getImage") == null ? null : Call(controlId, "getImage", context);
        }

        bool Flag(string controlId, string name, object context, bool unset = true)
        {
            var control = Find(controlId);
            var getter = "get" + char.ToUpperInvariant(name[0]) + name.Substring(1);
            if (control.Element.Attribute(getter) != null) return (bool)Call(controlId, getter, context);
            var value = (string)control.Element.Attribute(name);
            return value == null ? unset : bool.Parse(value);
        }

        string Text(string controlId, string name, object context)
        {
            var control = Find(controlId);
            var getter = "get" + char.ToUpperInvariant(name[0]) + name.Substring(1);
            if (control.Element.Attribute(getter) != null) return (string)Call(controlId, getter, context);
            return (string)control.Element.Attribute(name);
        }

        class Located
        {
            public string RibbonId;
            public XElement Element;
        }

        Located Find(string controlId)
        {
            lock (documents)
            {
                foreach (var document in documents)
                {
                    var element = document.Value.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == controlId);
                    if (element != null) return new Located { RibbonId = document.Key, Element = element };
                }
            }
            throw new ArgumentException(string.Format("No loaded ribbon has a control with id \"{0}\".", controlId), "controlId");
        }

        /// <summary>
        /// Calls the callback the control's attribute names, with an IRibbonControl for it and the extra
        /// arguments; without a context the control gets the one Office gives: the current folder in a
        /// folder context menu, else the active explorer (Explorer ribbon) or active inspector.
        /// </summary>
        public object Call(string controlId, string attribute, object context = null, params object[] extra)
        {
            var control = Find(controlId);
            var callback = (string)control.Element.Attribute(attribute);
            if (callback == null)
            {
                throw new ArgumentException(string.Format("Control \"{0}\" has no {1} callback.", controlId, attribute), "attribute");
            }
            if (context == null) context = DefaultContext(control);
            var args = new List<object> { new RibbonControl(controlId, context, (string)control.Element.Attribute("tag")) };
            args.AddRange(extra);
            return Invoke(callback, args.ToArray());
        }

        object DefaultContext(Located control)
        {
            if (control.RibbonId != ExplorerRibbonId) return host.ActiveInspector;
            var explorer = host.ActiveExplorer;
            var menu = control.Element.Ancestors().FirstOrDefault(e => e.Name.LocalName == "contextMenu");
            if (menu != null && ((string)menu.Attribute("idMso") ?? "").IndexOf("Folder", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return explorer == null ? null : explorer.CurrentFolder;
            }
            return explorer;
        }

        object Invoke(string callback, params object[] args)
        {
            var target = Extensibility;
            var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, callback, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                throw new MissingMethodException(string.Format("The ribbon {0} has no public method {1} taking {2} argument(s).", target.GetType().FullName, callback, args.Length));
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id, object context, string tag)
            {
                Id = id;
                Context = context;
                Tag = tag;
            }

            public string Id { get; private set; }
            public object Context { get; private set; }
            public string Tag { get; private set; }
        }

        class HostRibbonUI : IRibbonUI
        {
            readonly OutlookRibbon ribbon;
            public HostRibbonUI(OutlookRibbon ribbon) { this.ribbon = ribbon; }

            void Add(string id) { lock (ribbon.invalidated) ribbon.invalidated.Add(id); }
            public void Invalidate() { Add("*"); }
            public void InvalidateControl(string ControlID) { Add(ControlID); }
            public void InvalidateControlMso(string ControlID) { Add(ControlID); }
            public void ActivateTab(string ControlID) { }
        }
    }
}
