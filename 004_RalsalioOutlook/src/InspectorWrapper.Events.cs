/*
 * Wraps one Outlook inspector window. The constructor gives the wrapper a fresh Guid, routes the
 * inspector's window events to overridable handlers and then calls Initialize. When the inspector
 * closes, Inspector_Close runs the Close hook and unhooks every handler it added. It then raises
 * Closed with the Id, so the owner can drop the wrapper, and clears the Inspector reference.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace Ralsalio.Outlook
{
    /// <summary>
    /// Raised with the wrapper's Id when its inspector closes, so the owner can drop it.
    /// </summary>
    internal delegate void InspectorWrapperClosedEventHandler(Guid Id);

    internal abstract partial class InspectorWrapper
    {
        /// <summary>
        /// Hooks the inspector's events to the virtual handlers and lets the subclass initialise.
        /// </summary>
        protected InspectorWrapper(Inspector inspector)
        {
            // A new Guid for each wrapper, so ThisAddIn can key its table of open wrappers by it
            // without two wrappers sharing a key.
            Id = Guid.NewGuid();
            Inspector = inspector;

            // The cast selects the event interface, since Inspector has both a Close method and a
            // Close event.
            InspectorEvents_10_Event Events = (InspectorEvents_10_Event)Inspector;
            Events.Close += new InspectorEvents_10_CloseEventHandler(Inspector_Close);
            Events.Activate += new InspectorEvents_10_ActivateEventHandler(Activate);
            Events.Deactivate += new InspectorEvents_10_DeactivateEventHandler(Deactivate);
            Events.BeforeMaximize += new InspectorEvents_10_BeforeMaximizeEventHandler(BeforeMaximize);
            Events.BeforeMinimize += new InspectorEvents_10_BeforeMinimizeEventHandler(BeforeMinimize);
            Events.BeforeMove += new InspectorEvents_10_BeforeMoveEventHandler(BeforeMove);
            Events.BeforeSize += new InspectorEvents_10_BeforeSizeEventHandler(BeforeSize);
            Events.PageChange += new InspectorEvents_10_PageChangeEventHandler(PageChange);

            // Runs inside the base constructor, after the events are hooked and Inspector is set,
            // but before any subclass constructor body has run.
            Initialize();
        }

        private void Inspector_Close()
        {
            // The subclass hook runs first, while Inspector is still set.
            Close();

            InspectorEvents_10_Event Events = (InspectorEvents_10_Event)Inspector;
            // A new delegate for the same method and target equals the one added in the
            // constructor, so it removes that one.
            Events.Close -= new InspectorEvents_10_CloseEventHandler(Inspector_Close);
            Events.Activate -= new InspectorEvents_10_ActivateEventHandler(Activate);
            Events.Deactivate -= new InspectorEvents_10_DeactivateEventHandler(Deactivate);
            Events.BeforeMaximize -= new InspectorEvents_10_BeforeMaximizeEventHandler(BeforeMaximize);
            Events.BeforeMinimize -= new InspectorEvents_10_BeforeMinimizeEventHandler(BeforeMinimize);
            Events.BeforeMove -= new InspectorEvents_10_BeforeMoveEventHandler(BeforeMove);
            Events.BeforeSize -= new InspectorEvents_10_BeforeSizeEventHandler(BeforeSize);
            Events.PageChange -= new InspectorEvents_10_PageChangeEventHandler(PageChange);

            if (Closed != null)
            {
                Closed(Id);
            }
            // Cleared last, after Closed has been raised with the wrapper's Id.
            Inspector = null;
        }
    }

    /// <summary>
    /// Wrapper for mail inspectors; its hooks are the empty defaults.
    /// </summary>
    internal class MailItemWrapper : InspectorWrapper
    {
        public MailItemWrapper(Inspector inspector)
            : base(inspector)
        {
        }
    }
}
