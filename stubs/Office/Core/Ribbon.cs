// Stand-in for the ribbon interfaces of the Office core interop assembly (Microsoft.Office.Core,
// office.dll): IRibbonExtensibility (an add-in's ribbon), IRibbonControl (the control a callback is
// called for) and IRibbonUI (handed to the onLoad callback). Stubs.Office.OutlookRibbon calls them
// as Office does.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        /// <summary>The customUI XML for the ribbon with that id, or null for none.</summary>
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        /// <summary>The window or object the control is shown for: an Explorer, an Inspector or a Folder.</summary>
        object Context { get; }
        string Tag { get; }
    }

    public interface IRibbonUI
    {
        /// <summary>Asks again for every callback-given value of every control.</summary>
        void Invalidate();
        /// <summary>Asks again for the callback-given values of one control.</summary>
        void InvalidateControl(string ControlID);
        void InvalidateControlMso(string ControlID);
        void ActivateTab(string ControlID);
    }
}
