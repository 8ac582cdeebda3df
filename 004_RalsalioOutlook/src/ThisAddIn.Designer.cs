namespace Ralsalio.Outlook
{
    /// <summary>
    /// The add-in class Outlook loads: it takes the host's Application and hooks Startup and Shutdown.
    /// </summary>
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        internal new Microsoft.Office.Interop.Outlook.Application Application;

        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, global::System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;
            this.InternalStartup();
        }

        private void InternalStartup()
        {
            this.Startup += new global::System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new global::System.EventHandler(ThisAddIn_Shutdown);
        }
    }

    /// <summary>
    /// The add-in, the host's factory and the form regions of an inspector.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals() { }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }

        private static ThisFormRegions _FormRegions = new ThisFormRegions();

        internal static ThisFormRegions FormRegions
        {
            get { return _FormRegions; }
        }
    }

    internal sealed class ThisFormRegions
    {
        internal WindowFormRegionCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get { return (WindowFormRegionCollection)Globals.ThisAddIn.GetFormRegions(inspector, typeof(WindowFormRegionCollection)); }
        }
    }

    /// <summary>
    /// The add-in's form regions in one inspector; a region that is not there is null.
    /// </summary>
    internal sealed class WindowFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        public WindowFormRegionCollection(global::System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list)
            : base(list)
        {
        }

        internal FormRegion1 FormRegion1
        {
            get { return global::System.Linq.Enumerable.FirstOrDefault(global::System.Linq.Enumerable.OfType<FormRegion1>(this)); }
        }

        internal FormRegion2 FormRegion2
        {
            get { return global::System.Linq.Enumerable.FirstOrDefault(global::System.Linq.Enumerable.OfType<FormRegion2>(this)); }
        }

        internal FormRegion3 FormRegion3
        {
            get { return global::System.Linq.Enumerable.FirstOrDefault(global::System.Linq.Enumerable.OfType<FormRegion3>(this)); }
        }
    }
}
