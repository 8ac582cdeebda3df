// Stand-in for the VSTO Outlook form-region types (Microsoft.Office.Tools.Outlook): FormRegionBase
// (a WinForms user control Outlook shows in an inspector), IFormRegion, IFormRegionFactory, the
// manifest with its icons, FormRegionType, the attributes that register a factory for message
// classes, and the base of a generated form-region collection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Outlook
{
    public enum FormRegionType
    {
        Separate = 0,
        Adjoining = 1,
        Replacement = 2,
        ReplaceAll = 3
    }

    public class FormRegionManifestIcons
    {
        public System.Drawing.Icon Default { get; set; }
        public System.Drawing.Icon Read { get; set; }
        public System.Drawing.Icon Unread { get; set; }
        public System.Drawing.Icon Window { get; set; }
    }

    /// <summary>How a form region registers: an unnamed manifest is not registered.</summary>
    public class FormRegionManifest
    {
        public FormRegionManifest() { Icons = new FormRegionManifestIcons(); }

        public string FormRegionName { get; set; }
        public FormRegionType FormRegionType { get; set; }
        public FormRegionManifestIcons Icons { get; private set; }
        public bool ShowReadingPane { get; set; }
        public string Title { get; set; }
    }

    public interface IFormRegion
    {
        Microsoft.Office.Interop.Outlook.FormRegion OutlookFormRegion { get; }
        object OutlookItem { get; }
    }

    /// <summary>Makes the form regions of one kind; the host finds factories in the add-in's assembly.</summary>
    public interface IFormRegionFactory
    {
        FormRegionManifest Manifest { get; }
        IFormRegion CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion);
    }

    /// <summary>A message class whose items show the factory's region (may be given more than once).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FormRegionMessageClassAttribute : Attribute
    {
        public FormRegionMessageClassAttribute(string messageClass) { MessageClass = messageClass; }
        public string MessageClass { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FormRegionNameAttribute : Attribute
    {
        public FormRegionNameAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public abstract class FormRegionBase : System.Windows.Forms.UserControl, IFormRegion
    {
        protected FormRegionBase(Factory factory, Microsoft.Office.Interop.Outlook.FormRegion formRegion)
        {
            OutlookFormRegion = formRegion;
        }

        public Microsoft.Office.Interop.Outlook.FormRegion OutlookFormRegion { get; private set; }
        /// <summary>The item the inspector shows.</summary>
        public object OutlookItem { get { return OutlookFormRegion == null ? null : OutlookFormRegion.Item; } }

        /// <summary>Raised when the inspector holding the region closes.</summary>
        public event EventHandler FormRegionClosed;

        internal void HostShow() { OnLoad(EventArgs.Empty); }

        internal void HostClose()
        {
            var handler = FormRegionClosed;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    /// <summary>The form regions of one window (base of a generated, typed collection).</summary>
    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list) : base(list) { }
    }
}
