// Stand-in for the event interfaces and delegates of the Outlook interop assembly
// (Microsoft.Office.Interop.Outlook): item events (ItemEvents_10), inspector events
// (InspectorEvents_10), explorer events and the Inspectors collection's NewInspector.
// As in Outlook, an item or inspector has a Close method and a Close event, so the events are
// reached through the event interface.
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_10_CustomPropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_10_BeforeReadEventHandler();
    public delegate void ItemEvents_10_ReadEventHandler();
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CustomActionEventHandler(object Action, object Response, ref bool Cancel);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);

    /// <summary>The events every stand-in item (contact, mail) raises.</summary>
    public interface ItemEvents_10_Event
    {
        /// <summary>Raised by Save before the item is stored; Cancel stops the save.</summary>
        event ItemEvents_10_WriteEventHandler Write;
        /// <summary>Raised after a built-in property was given a new value.</summary>
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
        /// <summary>Raised after a user property was given a new value.</summary>
        event ItemEvents_10_CustomPropertyChangeEventHandler CustomPropertyChange;
        /// <summary>Raised when an inspector is about to show the item.</summary>
        event ItemEvents_10_BeforeReadEventHandler BeforeRead;
        /// <summary>Raised when an inspector shows the item.</summary>
        event ItemEvents_10_ReadEventHandler Read;
        /// <summary>Raised when the item opens in an inspector; Cancel keeps it closed.</summary>
        event ItemEvents_10_OpenEventHandler Open;
        /// <summary>Raised when the item's inspector closes; Cancel keeps it open.</summary>
        event ItemEvents_10_CloseEventHandler Close;
        /// <summary>Raised by Send; Cancel stops the sending.</summary>
        event ItemEvents_10_SendEventHandler Send;
        /// <summary>Raised by a custom action; the host never runs custom actions.</summary>
        event ItemEvents_10_CustomActionEventHandler CustomAction;
        /// <summary>Raised by Delete; Cancel keeps the item.</summary>
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
    }

    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_DeactivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void InspectorEvents_10_BeforeMaximizeEventHandler(ref bool Cancel);
    public delegate void InspectorEvents_10_BeforeMinimizeEventHandler(ref bool Cancel);
    public delegate void InspectorEvents_10_BeforeMoveEventHandler(ref bool Cancel);
    public delegate void InspectorEvents_10_BeforeSizeEventHandler(ref bool Cancel);
    public delegate void InspectorEvents_10_PageChangeEventHandler(ref string ActivePageName);

    /// <summary>The events of an inspector window.</summary>
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_DeactivateEventHandler Deactivate;
        event InspectorEvents_10_CloseEventHandler Close;
        event InspectorEvents_10_BeforeMaximizeEventHandler BeforeMaximize;
        event InspectorEvents_10_BeforeMinimizeEventHandler BeforeMinimize;
        event InspectorEvents_10_BeforeMoveEventHandler BeforeMove;
        event InspectorEvents_10_BeforeSizeEventHandler BeforeSize;
        event InspectorEvents_10_PageChangeEventHandler PageChange;
    }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_ActivateEventHandler();

    /// <summary>The events of an explorer window.</summary>
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_ActivateEventHandler Activate;
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
}
