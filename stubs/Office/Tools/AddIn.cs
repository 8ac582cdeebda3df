// Stand-in for the VSTO add-in base classes (Microsoft.Office.Tools.AddInBase and
// Microsoft.Office.Tools.Outlook.OutlookAddInBase) and the Outlook factory interface: what an
// add-in's ThisAddIn derives from. Stubs.Office.OutlookHost.StartAddIn starts an add-in as Outlook
// does: Initialize, FinishInitialization (whose default raises Startup), then the ribbon and the
// form-region factories; Quit raises Shutdown.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Stubs.Office;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        protected AddInBase() { }

        /// <summary>Raised once the add-in is loaded.</summary>
        public event EventHandler Startup;
        /// <summary>Raised when Outlook closes or unloads the add-in.</summary>
        public event EventHandler Shutdown;

        /// <summary>First step of loading: the add-in takes its host objects.</summary>
        protected virtual void Initialize() { }

        /// <summary>Last step of loading; by default it raises Startup.</summary>
        protected virtual void FinishInitialization() { OnStartup(); }

        protected virtual void OnStartup()
        {
            var handler = Startup;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            var handler = Shutdown;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>The add-in's ribbon, asked for once after Startup (null: no ribbon).</summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() { return null; }

        internal void HostInitialize() { Initialize(); }
        internal void HostFinishInitialization() { FinishInitialization(); }
        internal void HostShutdown() { OnShutdown(); }
        internal IRibbonExtensibility HostCreateRibbon() { return CreateRibbonExtensibilityObject(); }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>What the host hands an Outlook add-in: it makes form-region manifests.</summary>
    public interface Factory
    {
        FormRegionManifest CreateFormRegionManifest();
    }

    public abstract class OutlookAddInBase : AddInBase
    {
        internal OutlookHost Host;

        protected OutlookAddInBase() { }

        /// <summary>The constructor an add-in's generated code calls (the stand-in host needs none of its values).</summary>
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier) { }

        /// <summary>The Outlook the add-in runs in (set before Initialize).</summary>
        public Microsoft.Office.Interop.Outlook.Application Application { get; internal set; }

        /// <summary>A host object by type: the Application (or its NameSpace).</summary>
        protected T GetHostItem<T>(Type type, string cookie)
        {
            object item = null;
            if (typeof(T).IsAssignableFrom(typeof(Microsoft.Office.Interop.Outlook.Application))) item = Application;
            else if (typeof(T).IsAssignableFrom(typeof(Microsoft.Office.Interop.Outlook.NameSpace))) item = Application.Session;
            if (item == null) throw new ArgumentException("The host has no item " + cookie + " of type " + type);
            return (T)item;
        }

        /// <summary>The form regions the add-in shows in that inspector.</summary>
        public IList<IFormRegion> GetFormRegions(object explorerOrInspector)
        {
            var inspector = explorerOrInspector as Microsoft.Office.Interop.Outlook.Inspector;
            return Host == null || inspector == null ? new List<IFormRegion>() : Host.FormRegionsOf(inspector);
        }

        /// <summary>The form regions of that inspector in a collection of the given type (built from an IList&lt;IFormRegion&gt;).</summary>
        public FormRegionCollectionBase GetFormRegions(object explorerOrInspector, Type formRegionCollectionType)
        {
            return (FormRegionCollectionBase)Activator.CreateInstance(formRegionCollectionType,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                null, new object[] { GetFormRegions(explorerOrInspector) }, null);
        }
    }
}
