/*
 * Supplies the Outlook ribbon for the add-in and answers the callbacks that Office makes on it.
 * GetCustomUI picks an embedded ribbon XML resource by ribbon ID, Exchange presence and decryption
 * state, and Ribbon_Load keeps the IRibbonUI that Office hands back. After that, Office calls the
 * get callbacks to decide visibility, enabled state, labels and images, and calls the action
 * callbacks when a control is clicked. Most callbacks fetch the active Explorer or Inspector, test
 * the MessageClass of the current item or selection, or look for a named user-defined property on
 * a folder, and release each COM reference with Marshal.ReleaseComObject. Sync settings are shared
 * through Properties.Settings, GlobalClass and the add-in scheduler, and the signature callbacks
 * rebuild the shared menu list from disk on every call.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using Ralsalio.Card;
using System.IO;
using NLog;
using Lucene.Net.Search;
using Lucene.Net.Index;

namespace Ralsalio.Outlook {
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// ComVisible is required because Office reaches GetCustomUI and every callback through COM
    /// late binding. It finds each public callback by its name, so renaming a public method breaks
    /// whichever ribbon control refers to it.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility {
        Microsoft.Office.Interop.Outlook.Application olApplication;

        /// <summary>
        /// NLog logger for this class. Each catch block below writes the full exception text to it
        /// before showing the error dialog.
        /// </summary>
        private NLog.Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shows the exception dialog in every catch block. If the user picks Abort there, the
        /// calling method runs System.Windows.Forms.Application.Exit.
        /// </summary>
        private GlobalErrorHandler erh = new GlobalErrorHandler();
        /// <summary>
        /// Signature names found by AddSignatureMenuName, in file-system order. Position i maps to
        /// the control whose Id is "signature" followed by i+1. GetLabelForSignature,
        /// GetVisibleForSignature and AttachSignature each replace and refill it before reading it,
        /// so nothing in it lasts beyond one callback.
        /// </summary>
        private List<string> menu = new List<string>();

        /// <summary>
        /// Keeps the Application passed in at construction. The methods shown here reach Outlook
        /// through Globals.ThisAddIn.Application instead.
        /// </summary>
        public Ribbon(Microsoft.Office.Interop.Outlook.Application outlookApplication) {
            this.olApplication = outlookApplication;
        }

        /// <summary>
        /// Office calls this once per ribbon ID and expects ribbon XML text back. The method only
        /// chooses a manifest resource name; GetResourceText turns that name into text. A name that
        /// matches no resource gives null, and the ribbon then gets no custom UI. With no active
        /// Explorer, neither branch runs and folderNamesXml stays empty, so no ribbon gets custom
        /// XML.
        /// </summary>
        public string GetCustomUI(string ribbonID) {

            string folderNamesXml = string.Empty;

            // ActiveExplorer() is null when Outlook has no main window open, for example when it
            // starts only to show an Inspector. In that case no ribbon ID gets custom XML.
            if (Globals.ThisAddIn.Application.ActiveExplorer() != null) {
                // Without Exchange, custom XML is given only while GlobalClass.DatabaseDecrypted
                // is true; while it is false, every ribbon ID falls through with an empty name.
                // With Exchange, only the Explorer ribbon is customised, and with a separate
                // resource.
                if (!GlobalClass.IsExchangePresent) {
                    //Outlook App Scenario
                    // see if we are in the Disable mode
                    if (GlobalClass.DatabaseDecrypted == true) {
                        // Example: ribbonID "Microsoft.Outlook.Contact" selects the
                        // RibbonInspector_Contact.xml resource, and
                        // "Microsoft.Outlook.Mail.Compose" selects the mail-compose one.
                        switch (ribbonID) {
                            case "Microsoft.Outlook.Explorer":
                                //return resource of XML text
                                folderNamesXml = "Ralsalio.Outlook.RibbonMenu.RibbonXML.RibbonExplorer.xml";
                                break;

                            case "Microsoft.Outlook.Contact":
                                folderNamesXml = "Ralsalio.Outlook.RibbonMenu.RibbonXML.RibbonInspector_Contact.xml";
                                break;

                            case "Microsoft.Outlook.Mail.Compose":
                                folderNamesXml = "Ralsalio.Outlook.RibbonMenu.RibbonXML.RibbonInspector_MailCompose.xml";
                                break;

                            // Any other ribbon ID, such as a read-mail inspector, gets an empty
                            // name and so no custom XML.
                            default:
                                folderNamesXml = "";
                                break;
                        }
                    }
                }
                else {
                    //Exchange scenario
                    switch (ribbonID) {
                        // With Exchange present, only the Explorer gets XML, from
                        // RibbonForExchange.xml. Inspector ribbons get nothing.
                        case "Microsoft.Outlook.Explorer":
                            folderNamesXml = "Ralsalio.Outlook.RibbonMenu.RibbonXML.RibbonForExchange.xml";
                            break;

                        default:
                            folderNamesXml = "";
                            break;
                    }
                }
            }

            // The resource name is matched without regard to case, so the casing of these literals
            // does not have to match the embedded name exactly.
            return GetResourceText(folderNamesXml);
        }

        /// <summary>
        /// Office passes the IRibbonUI once the custom XML has loaded. It is stored on ThisAddIn
        /// because that handle is the only way to invalidate controls, which makes Office call the
        /// get callbacks in this class again.
        /// </summary>
        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI) {
            Globals.ThisAddIn.RibbonUI = ribbonUI;
        }

        /// <summary>
        /// Shows an information box. In the format string, {0} is a newline and {1} is
        /// Product.OutlookAddInR, so each {0}{0} pair makes a blank line between sentences.
        /// </summary>
        public void DisplayExchangeMessage(Microsoft.Office.Core.IRibbonControl control) {
            System.Windows.Forms.MessageBox.Show(
                string.Format(@"Micosoft(R) Exchange(R) has been detected.{0}{0}{1} is not currently compatable with Micosoft Exchange therefore the {1} has been disabled.{0}{0}Stay tuned, Micosoft Exchange compatability is under development.", "\n", Product.OutlookAddInR), Product.OutlookAddInR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        #region /*EditCard ribbon on Inspector only*/

        /// <summary>
        /// Reads the item in the active Inspector and returns true only when its MessageClass is
        /// exactly "IPM.Contact". The three card classes, any other class and the no-Inspector case
        /// all give false. The Inspector reference is released as soon as CurrentItem has been
        /// taken; only oItem is used after that.
        /// </summary>
        public bool GetRibbonVisibility1(IRibbonControl control) {
            Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (oInspector != null) {
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;

                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                    
                // The comparison is an exact, case-sensitive string equality, so a derived class
                // such as "IPM.Contact.Something" goes to the final else and gives false.
                if (oItem.MessageClass == "IPM.Contact") {
                    Marshal.ReleaseComObject(oItem);
                    oItem = null;
                        return true;
                    }
                else if (oItem.MessageClass == "IPM.Contact.Ralsalio.BusinessCard" || oItem.MessageClass == "IPM.Contact.Ralsalio.ListCard" || oItem.MessageClass == "IPM.Contact.Ralsalio.PersonalCard") {
                    Marshal.ReleaseComObject(oItem);
                    oItem = null;
                        return false;
                    }
                else {
                    Marshal.ReleaseComObject(oItem);
                    oItem = null;
                        return false;
                    }
                }
            else {
                return false;
            }
        }

        /// <summary>
        /// The reverse of GetRibbonVisibility1: visible only for the three Ralsalio card message
        /// classes.
        /// </summary>
        public bool GetRibbonVisibility2(IRibbonControl control) {
            Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (oInspector != null) {
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;

                Marshal.ReleaseComObject(oInspector);
                oInspector = null;

                // The three card classes are tested first. Plain "IPM.Contact" and every other
                // class return false, so this is true exactly where GetRibbonVisibility1 is false
                // for an open item.
                if (oItem.MessageClass == "IPM.Contact.Ralsalio.BusinessCard" || oItem.MessageClass == "IPM.Contact.Ralsalio.ListCard" || oItem.MessageClass == "IPM.Contact.Ralsalio.PersonalCard") {
                    Marshal.ReleaseComObject(oItem);
                    oItem = null;
                        return true;
                    }
                else if (oItem.MessageClass == "IPM.Contact") {
                    Marshal.ReleaseComObject(oItem);
                    oItem = null;
                        return false;
                    }
                else {
                    Marshal.ReleaseComObject(oItem);
                    oItem = null;
                        return false;
                    }
                }
            else {
                return false;
            }
        }

        /// <summary>
        /// Always false. Any control bound to this callback stays disabled, whatever the context.
        /// </summary>
        public bool EnabledForTabFolder(IRibbonControl control) {
            return false;
        }

        /// <summary>
        /// Visible for contact folders without the Ralsalio user-defined property. oCurrentFolder
        /// is released only on the true branch.
        /// </summary>
        public bool GetExplorerDefaultRibbon(IRibbonControl control) {
            // Context only gates the check: the folder itself is taken from
            // ActiveExplorer().CurrentFolder. UserDefinedProperties.Find looks up the property by
            // the name in Constants.MessageClassRalsalio and gives null when the folder does not
            // define it.
            if (control.Context is Outlook.Explorer) {
                Outlook.Folder oCurrentFolder;
                Outlook.UserDefinedProperty oProp;
                Outlook.Explorer oExplorer;

                oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();
                oCurrentFolder = (Outlook.Folder)oExplorer.CurrentFolder;
                oProp = oCurrentFolder.UserDefinedProperties.Find(Constants.MessageClassRalsalio);

                if (oExplorer != null) {
                    Marshal.ReleaseComObject(oExplorer);
                    oExplorer = null;
                }

                // Example: a contacts folder whose DefaultMessageClass is "IPM.Contact" and that
                // lacks the property gives true. A mail folder, or a contacts folder that carries
                // the property, gives false.
                if (oProp == null && oCurrentFolder.DefaultMessageClass == "IPM.Contact") {
                    Marshal.ReleaseComObject(oCurrentFolder);
                    oCurrentFolder = null;

                    if (oProp != null) {
                        Marshal.ReleaseComObject(oProp);
                        oProp = null;
                    }

                    return true;
                }
                else {
                    if (oProp != null) {
                        Marshal.ReleaseComObject(oProp);
                        oProp = null;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Visible only for contact folders that do have the Ralsalio property; it is the
        /// complement of GetExplorerDefaultRibbon for contact folders.
        /// </summary>
        public bool GetExplorerRalsalioContactsRibbon(IRibbonControl control) {
            if (control.Context is Outlook.Explorer) {
                Outlook.Folder oCurrentFolder;
                Outlook.UserDefinedProperty oProp;
                Outlook.Explorer oExplorer;

                oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();
                oCurrentFolder = (Outlook.Folder)oExplorer.CurrentFolder;
                oProp = oCurrentFolder.UserDefinedProperties.Find(Constants.MessageClassRalsalio);

                // Both tests must hold. Example: a contacts folder with the property gives true, a
                // contacts folder without it gives false, and a calendar folder with it still
                // gives false because its DefaultMessageClass differs.
                if (oProp != null && oCurrentFolder.DefaultMessageClass == "IPM.Contact") {
                    Marshal.ReleaseComObject(oCurrentFolder);
                    oCurrentFolder = null;

                    Marshal.ReleaseComObject(oExplorer);
                    oExplorer = null;

                    if (oProp != null) {
                        Marshal.ReleaseComObject(oProp);
                        oProp = null;
                    }

                    return true;
                }
                else {
                    // Both the folder and the Explorer are released on this branch too, so each
                    // path releases every reference it took.
                    Marshal.ReleaseComObject(oCurrentFolder);
                    oCurrentFolder = null;

                    Marshal.ReleaseComObject(oExplorer);
                    oExplorer = null;

                    if (oProp != null) {
                        Marshal.ReleaseComObject(oProp);
                        oProp = null;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// The result depends only on the first selected item, because every branch inside the loop
        /// returns or breaks. A plain "IPM.Contact" item gives true. A contact item with any other
        /// class breaks out and reaches the final false. A non-contact first item, or an empty
        /// selection, gives true. A control context that is not an Explorer gives false.
        /// </summary>
        public bool GetRibbonForTask(IRibbonControl control) {
            if (control.Context is Outlook.Explorer) {
                Outlook.Explorer oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();

                // Selection.Count of 0, for example in an empty folder, takes the else branch and
                // returns true.
                if (oExplorer.Selection.Count > 0) {
                    foreach (var item in oExplorer.Selection) {
                        if (item is Outlook.ContactItem) {

                            Outlook.ContactItem oItem = item as Outlook.ContactItem;

                            if (oItem.MessageClass == "IPM.Contact") {
                                Marshal.ReleaseComObject(oItem);
                                oItem = null;

                                Marshal.ReleaseComObject(oExplorer);
                                oExplorer = null;

                                return true;
                            }
                            else {
                                Marshal.ReleaseComObject(oItem);
                                oItem = null;

                                if (oExplorer != null) {
                                    Marshal.ReleaseComObject(oExplorer);
                                    oExplorer = null;
                                    // break leaves the foreach; control then falls past the else
                                    // blocks to the closing return false. Example: a selected
                                    // BusinessCard contact hides the control.
                                    break;
                                }
                                else {
                                    break;
                                }
                            }
                        }

                        else {
                            // A first selected item that is not a contact, such as a mail item,
                            // makes the method return true.
                            if (oExplorer != null) {
                                Marshal.ReleaseComObject(oExplorer);
                                oExplorer = null;
                                return true;
                            }
                            else {
                                return true;
                            }
                        }
                    }
                }
                else {
                    if (oExplorer != null) {
                        Marshal.ReleaseComObject(oExplorer);
                        oExplorer = null;
                        return true;
                    }
                    else {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors GetRibbonForTask with the tests reversed. A first selected item of one of the
        /// three card classes gives true. A plain contact gives false by breaking out of the loop.
        /// A non-contact item, an empty selection or a non-Explorer context gives false.
        /// </summary>
        public bool GetRalsalioRibbonForTask(IRibbonControl control) {
            if (control.Context is Outlook.Explorer) {
                Outlook.Explorer oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();

                if (oExplorer.Selection.Count > 0) {
                    foreach (var item in oExplorer.Selection) {
                        if (item is Outlook.ContactItem) {
                            Outlook.ContactItem oItem = item as Outlook.ContactItem;

                            // Only the first item counts here too. Example: selecting a ListCard
                            // and then a plain contact returns true, because the loop never
                            // reaches the second item.
                            if (oItem.MessageClass == "IPM.Contact.Ralsalio.BusinessCard" || oItem.MessageClass == "IPM.Contact.Ralsalio.ListCard" || oItem.MessageClass == "IPM.Contact.Ralsalio.PersonalCard") {
                                Marshal.ReleaseComObject(oItem);
                                oItem = null;

                                Marshal.ReleaseComObject(oExplorer);
                                oExplorer = null;

                                return true;
                            }
                            else {
                                Marshal.ReleaseComObject(oItem);
                                oItem = null;

                                if (oExplorer != null) {
                                    Marshal.ReleaseComObject(oExplorer);
                                    oExplorer = null;
                                    break;
                                }
                                else {
                                    break;
                                }
                            }
                        }

                        else {
                            if (oExplorer != null) {
                                Marshal.ReleaseComObject(oExplorer);
                                oExplorer = null;
                                return false;
                            }
                            else {
                                return false;
                            }
                        }
                    }
                }
                else {
                    if (oExplorer != null) {
                        Marshal.ReleaseComObject(oExplorer);
                        oExplorer = null;
                        return false;
                    }
                    else {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at the first selected item. It returns true when that item is a contact of a
        /// card class, and false for a plain contact, a non-contact item or an empty selection,
        /// because enabled starts false.
        /// </summary>
        public bool GetVisibleForBusinessCard(IRibbonControl control) {
            bool enabled = false;

            Outlook.Explorer oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();

            if (oExplorer.Selection.Count > 0) {
                // Outlook collections are 1-based, so Selection[1] is the first selected item.
                object oItem = oExplorer.Selection[1];
                if (oItem is Outlook.ContactItem) {
                    Outlook.ContactItem oContact = oItem as Outlook.ContactItem;
                    if (oContact.MessageClass == "IPM.Contact.Ralsalio.ListCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.BusinessCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.PersonalCard") {
                        Marshal.ReleaseComObject(oContact);
                        oContact = null;
                        enabled = true;
                    }
                    else {
                        Marshal.ReleaseComObject(oContact);
                        oContact = null;
                        enabled = false;
                    }
                }

                oItem = null;
            }

            if (oExplorer != null) {
                Marshal.ReleaseComObject(oExplorer);
                oExplorer = null;
            }

            return enabled;
        }

        /// <summary>
        /// Starts from true and turns false only when exactly one item is selected and it is a
        /// card-class contact. Example: two selected BusinessCards give true, because the Count ==
        /// 1 test fails before any item is read.
        /// </summary>
        public bool GetVisibleForDeletedItems(IRibbonControl control) {
            bool enabled = true;

            Outlook.Explorer oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();

            if (oExplorer.Selection.Count == 1) {
                object oItem = oExplorer.Selection[1];
                if (oItem is Outlook.ContactItem) {
                    Outlook.ContactItem oContact = oItem as Outlook.ContactItem;
                    if (oContact.MessageClass == "IPM.Contact.Ralsalio.ListCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.BusinessCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.PersonalCard") {
                        Marshal.ReleaseComObject(oContact);
                        oContact = null;
                        enabled = false;
                    }
                }

                oItem = null;
            }

            if (oExplorer != null) {
                Marshal.ReleaseComObject(oExplorer);
                oExplorer = null;
            }
            return enabled;
        }

        /// <summary>
        /// Scans every selected item and turns false at the first card-class contact, stopping
        /// there. Example: with three items where the second is a PersonalCard, the loop ends after
        /// two passes and returns false. An empty selection, or one with no card contacts, keeps
        /// true.
        /// </summary>
        public bool GetVisibleForMultipleItems(IRibbonControl control) {
            Outlook.Explorer oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();
            object oItem;
            Outlook.ContactItem oContact;

            bool enabled = true;

            // Selection.Count is read through COM on every pass, and indexing starts at 1 as
            // Outlook requires.
            for (int i = 1; i <= oExplorer.Selection.Count; i++) {
                oItem = oExplorer.Selection[i];
                if (oItem is Outlook.ContactItem) {
                    oContact = oItem as Outlook.ContactItem;
                    if (oContact.MessageClass == "IPM.Contact.Ralsalio.ListCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.BusinessCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.PersonalCard") {
                        Marshal.ReleaseComObject(oContact);
                        oContact = null;
                        enabled = false;
                        break;
                    }
                    else {
                        continue;
                    }
                }
                oItem = null;
            }

            if (oExplorer != null) {
                Marshal.ReleaseComObject(oExplorer);
                oExplorer = null;
            }
            return enabled;
        }

        /// <summary>
        /// The inverse of GetVisibleForBusinessCard for a contact in first position: a card-class
        /// contact gives false and any other contact gives true. A non-contact first item or an
        /// empty selection leaves the starting value, true.
        /// </summary>
        public bool GetVisibleForDefaultBusinessCard(IRibbonControl control) {
            bool enabled = true;

            Outlook.Explorer oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();

            if (oExplorer.Selection.Count > 0) {
                object oItem = oExplorer.Selection[1];
                if (oItem is Outlook.ContactItem) {
                    Outlook.ContactItem oContact = oItem as Outlook.ContactItem;
                    if (oContact.MessageClass == "IPM.Contact.Ralsalio.ListCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.BusinessCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.PersonalCard") {
                        Marshal.ReleaseComObject(oContact);
                        oContact = null;
                        enabled = false;
                    }
                    else {
                        Marshal.ReleaseComObject(oContact);
                        oContact = null;
                        enabled = true;
                    }
                }

                oItem = null;
            }

            if (oExplorer != null) {
                Marshal.ReleaseComObject(oExplorer);
                oExplorer = null;
            }
            return enabled;
        }

        /// <summary>
        /// The same decision as GetVisibleForDefaultBusinessCard: false only when the first
        /// selected item is a contact of one of the three card classes, true in every other case,
        /// including an empty selection.
        /// </summary>
        public bool GetVisibleForDefaultContact(IRibbonControl control) {
            bool enabled = true;

            Outlook.Explorer oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();

            if (oExplorer.Selection.Count > 0) {
                object oItem = oExplorer.Selection[1];
                if (oItem is Outlook.ContactItem) {
                    Outlook.ContactItem oContact = oItem as Outlook.ContactItem;
                    if (oContact.MessageClass == "IPM.Contact.Ralsalio.ListCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.BusinessCard" || oContact.MessageClass == "IPM.Contact.Ralsalio.PersonalCard") {
                        Marshal.ReleaseComObject(oContact);
                        oContact = null;
                        enabled = false;
                    }
                    else {
                        Marshal.ReleaseComObject(oContact);
                        oContact = null;
                        enabled = true;
                    }
                }
                oItem = null;
            }

            if (oExplorer != null) {
                Marshal.ReleaseComObject(oExplorer);
                oExplorer = null;
            }

            return enabled;
        }

        /// <summary>
        /// Hides view options in Ralsalio contact folders. oExplorer is released before the check,
        /// and released again in the else branch only when it was not null.
        /// </summary>
        public bool GetVisibleForViewMenuDisplay(IRibbonControl control) {
            Outlook.Explorer oExplorer = (Outlook.Explorer)Globals.ThisAddIn.Application.ActiveExplorer();
            // The as-cast gives null when CurrentFolder is not an Outlook.Folder. The else branch
            // then returns true, so the view options stay shown.
            Outlook.Folder oFolder = oExplorer.CurrentFolder as Outlook.Folder;

            if (oFolder != null) {
                Outlook.UserDefinedProperty oProp = (Outlook.UserDefinedProperty)oFolder.UserDefinedProperties.Find(Constants.MessageClassRalsalio);
                Marshal.ReleaseComObject(oExplorer);

                // Example: a contacts folder that carries the property hides the view options with
                // false, while a mail folder or an ordinary contacts folder returns true.
                if (oProp != null && oFolder.DefaultMessageClass == "IPM.Contact") {
                    if (oProp != null) {
                        Marshal.ReleaseComObject(oProp);
                        oProp = null;
                    }

                    Marshal.ReleaseComObject(oFolder);
                    oFolder = null;

                    return false;
                }
                else {
                    if (oProp != null) {
                        Marshal.ReleaseComObject(oProp);
                        oProp = null;
                    }

                    Marshal.ReleaseComObject(oFolder);
                    oFolder = null;

                    return true;
                }
            }
            else {
                if (oFolder != null) {
                    Marshal.ReleaseComObject(oFolder);
                    oFolder = null;
                }

                if (oExplorer != null) {
                    Marshal.ReleaseComObject(oExplorer);
                    oExplorer = null;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads the folder from control.Context, which is the clicked folder in a folder context
        /// menu. It returns false only for a contacts folder that carries the property named by
        /// Constants.MessageClassRalsalio. Any other folder, or a context that is not a Folder,
        /// gives true.
        /// </summary>
        public bool GetVisibleForFolder(IRibbonControl control) {
            Outlook.Folder oFolder = control.Context as Outlook.Folder;

            if (oFolder != null) {
                Outlook.UserDefinedProperty oProp = (Outlook.UserDefinedProperty)oFolder.UserDefinedProperties.Find(Constants.MessageClassRalsalio);

                // Example: right-clicking the add-in's own contacts folder hides the control.
                // Right-clicking Inbox finds no property and shows it.
                if (oProp != null && oFolder.DefaultMessageClass == "IPM.Contact") {
                    if (oProp != null) {
                        Marshal.ReleaseComObject(oProp);
                        oProp = null;
                    }

                    Marshal.ReleaseComObject(oFolder);
                    oFolder = null;

                    return false;
                }
                else {
                    if (oFolder != null) {
                        Marshal.ReleaseComObject(oFolder);
                        oFolder = null;
                    }

                    return true;
                }

            }
            else {
                if (oFolder != null) {
                    Marshal.ReleaseComObject(oFolder);
                    oFolder = null;
                }

                return true;
            }
        }

        /// <summary>
        /// Renaming is turned off only for the built-in "&lt;Ralsalio&gt; Contacts" folder among
        /// Ralsalio contact folders. folder and oFolder are the same RCW, so it is released only
        /// once.
        /// </summary>
        public bool GetEnableForRenameFolder(IRibbonControl control) {
            Outlook.Folder oFolder = control.Context as Outlook.Folder;
            if (oFolder != null) {
                Outlook.Folder folder = (Outlook.Folder)oFolder;
                Outlook.UserDefinedProperty prop = (Outlook.UserDefinedProperty)folder.UserDefinedProperties.Find(Constants.MessageClassRalsalio);

                // A folder without the property, or whose default item type is not a contact, can
                // always be renamed, so this branch only decides between the built-in folder and
                // other folders of the same kind.
                if (prop != null && oFolder.DefaultMessageClass == "IPM.Contact") {
                    // The name must equal Product.Ralsalio followed by " Contacts" exactly.
                    // Example: if Product.Ralsalio were "X", a folder named "X Contacts" gives
                    // false and "X Contacts 2" gives true.
                    if (folder.Name == string.Format("{0} Contacts", Product.Ralsalio)) {
                        if (oFolder != null) {
                            Marshal.ReleaseComObject(oFolder);
                            oFolder = null;
                            folder = null;
                        }

                        if (folder != null) {
                            Marshal.ReleaseComObject(folder);
                            folder = null;
                        }

                        if (prop != null) {
                            Marshal.ReleaseComObject(prop);
                            prop = null;
                        }

                        return false;
                    }
                    else {
                        if (folder != null) {
                            Marshal.ReleaseComObject(folder);
                            folder = null;
                            oFolder = null;
                        }

                        if (oFolder != null) {
                            Marshal.ReleaseComObject(oFolder);
                            oFolder = null;
                        }

                        if (prop != null) {
                            Marshal.ReleaseComObject(prop);
                            prop = null;
                        }

                        return true;
                    }
                }
                else {
                    if (folder != null) {
                        Marshal.ReleaseComObject(folder);
                        folder = null;
                        oFolder = null;
                    }

                    if (oFolder != null) {
                        Marshal.ReleaseComObject(oFolder);
                        oFolder = null;
                    }

                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// True whenever at least one item is selected in the active Explorer, whatever the item
        /// type. An empty selection gives false.
        /// </summary>
        public bool GetEnabledForForwardContact(IRibbonControl control) {
            if (Globals.ThisAddIn.Application.ActiveExplorer().Selection.Count > 0) {
                return true;
            }
            else {
                return false;
            }
        }

        #endregion

        #region image settings for multiple buttons on ribbons
        /// <summary>
        /// Maps a control Id to its button image; several Ids share one picture. Icon resources
        /// such as refresh and ralsalio are turned into bitmaps with ToBitmap, mycards, allcards,
        /// mysignnature and magnify are wrapped in new Bitmap objects, and business_dir is returned
        /// as it is. An Id not listed returns null, which leaves that control without a custom
        /// image.
        /// </summary>
        public Bitmap GetImage(IRibbonControl control) {
            switch (control.Id) {
                case "mail_refresh":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.refresh.ToBitmap());

                case "calendar_refresh":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.refresh.ToBitmap());

                case "contacts_refresh":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.refresh.ToBitmap());

                case "tasks_refresh":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.refresh.ToBitmap());

                case "notes_refresh":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.refresh.ToBitmap());

                case "ralsalio_refresh":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.refresh.ToBitmap());

                case "contacts_autosetting":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.refresh.ToBitmap());

                case "ralsalio_autosetting":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.refresh.ToBitmap());

                case "customNewMailGroup1_Attachment":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.mycards);

                case "customTabGroup1_Attachment":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.mycards);

                case "customNewMailGroup1_OtherAttachment":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.allcards);

                case "customTabGroup1_OtherAttachment":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.allcards);

                case "tabContacts_RalsalioPlus":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.ralsalio.ToBitmap());

                case "RalsalioPlus":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.ralsalio.ToBitmap());

                case "customTaskGroup_RalsalioPlus2":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.ralsalio.ToBitmap());

                case "custommenu_RalsalioSignature":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.mysignnature);

                case "customTabGroup4_RalsalioWebsite":
                    return global::Ralsalio.Outlook.Properties.Resources.business_dir;

                case "ralsaliowebsite":
                    return global::Ralsalio.Outlook.Properties.Resources.business_dir;

                case "ralsaliowebsite2":
                    return global::Ralsalio.Outlook.Properties.Resources.business_dir;

                case "RalsalioBusinessDirectory":
                    return global::Ralsalio.Outlook.Properties.Resources.business_dir;

                case "searchRalsalio":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.magnify);

                case "searchRalsalio2":
                    return new Bitmap(global::Ralsalio.Outlook.Properties.Resources.magnify);

                default:
                    return null;
            }
        }
        #endregion

        #region function for optimise performance
        /// <summary>
        /// Toggle-button callback; isPressed is the button's new state. The job is paused first.
        /// The setting is then saved to disk and mirrored in GlobalClass, and the job is resumed
        /// only when sync is turned on, so switching it off leaves the job paused. RefreshCombobox
        /// runs last so the interval box reflects the new state.
        /// </summary>
        public void AutoUpdateSetting(IRibbonControl control, bool isPressed) {
            try {
                // Pauses the scheduler job named "SynchroniseSettings" in group "Synchronise".
                // AutoUpdateSetting and ChangeAutoUpdateSetting both use this same name and group.
                ThisAddIn.Scheduler.PauseJob("SynchroniseSettings", "Synchronise");
                Properties.Settings.Default.Sync_Automatically = isPressed;
                Properties.Settings.Default.Save();

                GlobalClass.Sync_Automatically = isPressed;
                if (isPressed) {
                    ThisAddIn.Scheduler.ResumeJob("SynchroniseSettings", "Synchronise");
                }
                Globals.ThisAddIn.RefreshCombobox();
                GetAutoButtonPressed(control);
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// Combo-box callback; text is the entry the user picked. Each known entry becomes minutes;
        /// for example "Every 1 hour" becomes 60 and "Every 4 hours" becomes 240. Any other text
        /// leaves minute at 0, and 0 is then saved. Unlike AutoUpdateSetting, this always resumes
        /// the job. PauseJob runs before the try, so an exception from it goes to the caller rather
        /// than to the error dialog.
        /// </summary>
        public void ChangeAutoUpdateSetting(IRibbonControl control, string text) {
            ThisAddIn.Scheduler.PauseJob("SynchroniseSettings", "Synchronise");
            try {
                int minute = 0;
                if (text == "Every 5 minutes") {
                    minute = 5;
                }
                else if (text == "Every 15 minutes") {
                    minute = 15;
                }
                else if (text == "Every 30 minutes") {
                    minute = 30;
                }
                else if (text == "Every 1 hour") {
                    minute = 60;
                }
                else if (text == "Every 4 hours") {
                    minute = 240;
                }
                // The value is stored both in the persisted settings and in
                // GlobalClass.Sync_Interval, which keeps the two in step for whatever reads each
                // one.
                Properties.Settings.Default.Sync_Interval = minute;
                Properties.Settings.Default.Save();

                GlobalClass.Sync_Interval = minute;
                ThisAddIn.Scheduler.ResumeJob("SynchroniseSettings", "Synchronise");

                Globals.ThisAddIn.RefreshCombobox();
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// The inverse of ChangeAutoUpdateSetting. The strings must match that method's strings
        /// character for character, or a saved interval would not show again in the combo box. A
        /// stored value outside the five known ones, such as 0, returns null.
        /// </summary>
        public string GetIntervalText(IRibbonControl control) {

            if (Properties.Settings.Default.Sync_Interval == 5) {
                return "Every 5 minutes";
            }
            else if (Properties.Settings.Default.Sync_Interval == 15) {
                return "Every 15 minutes";
            }
            else if (Properties.Settings.Default.Sync_Interval == 30) {
                return "Every 30 minutes";
            }
            else if (Properties.Settings.Default.Sync_Interval == 60) {
                return "Every 1 hour";
            }
            else if (Properties.Settings.Default.Sync_Interval == 240) {
                return "Every 4 hours";
            }

            return null;
        }

        /// <summary>
        /// Returns the saved Sync_Automatically flag. Because AutoUpdateSetting calls Save, the
        /// toggle shows the same state after Outlook restarts.
        /// </summary>
        public bool GetAutoButtonPressed(IRibbonControl control) {

            if (Properties.Settings.Default.Sync_Automatically) {
                return true;
            }
            else {
                return false;
            }
        }

        #endregion

        #region functions for button controls
        /// <summary>
        /// Label for the first e-mail button in a contact Inspector: the contact's Email1Address,
        /// or "" when that address is null. Any exception, for example when no Inspector is active,
        /// is logged and shown in the dialog, and the method then still returns "".
        /// </summary>
        public string GetLabelForEmail1(IRibbonControl control) {
            string label = "";

            try {
                Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;
                
                if (oItem.Email1Address != null) {
                    label = oItem.Email1Address;
                }

                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }

            return label;
        }

        /// <summary>
        /// Same as GetLabelForEmail1, but reads Email2Address.
        /// </summary>
        public string GetLabelForEmail2(IRibbonControl control) {
            string label = "";

            try {
                Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;

                if (oItem.Email2Address != null) {
                    label = oItem.Email2Address;
                }

                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }

            return label;
        }

        /// <summary>
        /// Same as GetLabelForEmail1, but reads Email3Address.
        /// </summary>
        public string GetLabelForEmail3(IRibbonControl control) {
            string label = "";

            try {
                Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;

                if (oItem.Email3Address != null) {
                    label = oItem.Email3Address;
                }

                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }

            return label;
        }

        /// <summary>
        /// Shows the first e-mail button only when Email1Address is not null, matching the label
        /// from GetLabelForEmail1. There is no try block here, so a COM error reaches Office
        /// instead of the error dialog.
        /// </summary>
        public bool GetVisibleForEmail1(IRibbonControl control) {
            Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
            Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;
            if (oItem.Email1Address != null) {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                return true;
            }
            else {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                return false;
            }
        }

        /// <summary>
        /// Same test as GetVisibleForEmail1, applied to Email2Address.
        /// </summary>
        public bool GetVisibleForEmail2(IRibbonControl control) {
            Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
            Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;
            if (oItem.Email2Address != null) {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                return true;
            }
            else {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                return false;
            }
        }

        /// <summary>
        /// Same test as GetVisibleForEmail1, applied to Email3Address.
        /// </summary>
        public bool GetVisibleForEmail3(IRibbonControl control) {
            Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
            Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;
            if (oItem.Email3Address != null) {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                return true;
            }
            else {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                return false;
            }
        }

        /// <summary>
        /// Counts how many of the three addresses are not null and shows the control only when
        /// there are at least two, since a single address already has its own button. Example:
        /// Email1 and Email3 set gives a count of 2, so true. Only Email2 set gives 1, so false.
        /// None set gives 0, so false.
        /// </summary>
        public bool GetVisibleForEmail4(IRibbonControl control) {
            Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
            Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;
            int enable = 0;
            bool enabled = false;

            if (oItem.Email1Address != null) {
                enable++;
            }

            if (oItem.Email2Address != null) {
                enable++;
            }

            if (oItem.Email3Address != null) {
                enable++;
            }

            if (enable == 1) {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                enabled = false;
            }
            else if (enable > 1) {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                enabled = true;
            }
            else {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
                enabled = false;
            }

            if (oItem != null) {
                Marshal.ReleaseComObject(oItem);
                oItem = null;
            }
            if (oInspector != null) {
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
            }
            return enabled;
        }

        /// <summary>
        /// Creates a new mail, adds Email1Address as its only recipient and shows it with
        /// Display(false), which is non-modal, so the callback returns while the window stays open.
        /// The mail, the contact and the Inspector are then released in that order.
        /// </summary>
        public void SendEmail1(IRibbonControl control) {
            try {
                Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;

                Outlook.MailItem mail = (Outlook.MailItem)Globals.ThisAddIn.Application.CreateItem(Outlook.OlItemType.olMailItem);
                mail.Recipients.Add(oItem.Email1Address);
                mail.Display(false);

                Marshal.ReleaseComObject(mail);
                mail = null;
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;

            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// Same as SendEmail1, using Email2Address as the recipient.
        /// </summary>
        public void SendEmail2(IRibbonControl control) {
            try {
                Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;

                Outlook.MailItem mail = (Outlook.MailItem)Globals.ThisAddIn.Application.CreateItem(Outlook.OlItemType.olMailItem);
                mail.Recipients.Add(oItem.Email2Address);
                mail.Display(false);

                Marshal.ReleaseComObject(mail);
                mail = null;
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// Same as SendEmail1, using Email3Address as the recipient.
        /// </summary>
        public void SendEmail3(IRibbonControl control) {
            try {
                Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;

                Outlook.MailItem mail = (Outlook.MailItem)Globals.ThisAddIn.Application.CreateItem(Outlook.OlItemType.olMailItem);
                mail.Recipients.Add(oItem.Email3Address);
                mail.Display(false);

                Marshal.ReleaseComObject(mail);
                mail = null;
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// Adds every non-null address in the order 1, 2, 3. The else-if chain lists all seven
        /// non-empty combinations, so exactly one branch adds recipients. Example: only Email1 and
        /// Email3 set matches the third test and gives two recipients. With no address at all, a
        /// debug line is logged and an empty mail is still displayed.
        /// </summary>
        public void SendEmailAll(IRibbonControl control) {
            try {
                Outlook.Inspector oInspector = Globals.ThisAddIn.Application.ActiveInspector();
                Outlook.ContactItem oItem = oInspector.CurrentItem as Outlook.ContactItem;

                Outlook.MailItem mail = (Outlook.MailItem)Globals.ThisAddIn.Application.CreateItem(Outlook.OlItemType.olMailItem);

                if (oItem.Email1Address != null && oItem.Email2Address != null && oItem.Email3Address != null) {
                    mail.Recipients.Add(oItem.Email1Address);
                    mail.Recipients.Add(oItem.Email2Address);
                    mail.Recipients.Add(oItem.Email3Address);
                }
                else if (oItem.Email1Address != null && oItem.Email2Address != null) {
                    mail.Recipients.Add(oItem.Email1Address);
                    mail.Recipients.Add(oItem.Email2Address);
                }
                else if (oItem.Email1Address != null && oItem.Email3Address != null) {
                    mail.Recipients.Add(oItem.Email1Address);
                    mail.Recipients.Add(oItem.Email3Address);
                }
                else if (oItem.Email2Address != null && oItem.Email3Address != null) {
                    mail.Recipients.Add(oItem.Email2Address);
                    mail.Recipients.Add(oItem.Email3Address);
                }
                else if (oItem.Email1Address != null) {
                    mail.Recipients.Add(oItem.Email1Address);
                }
                else if (oItem.Email2Address != null) {
                    mail.Recipients.Add(oItem.Email2Address);
                }
                else if (oItem.Email3Address != null) {
                    mail.Recipients.Add(oItem.Email3Address);
                }
                else
                {
                    Log.Debug("Something wrong has been happend in the SendEmailAll function");
                }

                mail.Display(false);

                Marshal.ReleaseComObject(mail);
                mail = null;
                Marshal.ReleaseComObject(oItem);
                oItem = null;
                Marshal.ReleaseComObject(oInspector);
                oInspector = null;


            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        #region function for My Cards Buttons
        /// <summary>
        /// Starts the executable at Env.PlusPath with the single argument "Search". If the file
        /// does not exist, an error box names the expected path and nothing is started.
        /// </summary>
        public void SearchRalsalioContact(IRibbonControl control) {
            if (!System.IO.File.Exists(Env.PlusPath)) {
                System.Windows.Forms.MessageBox.Show(string.Format(@"Can't find {0} ('{1}'). Is Plus installed?", Product.Plus, Env.PlusPath), Product.OutlookAddInR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            System.Diagnostics.Process.Start(Env.PlusPath, "Search");
        }

        /// <summary>
        /// Runs on a compose Inspector taken from control.Context. It returns early when the
        /// current item is not a MailItem. The user picks cards in a dialog that allows several
        /// selections; CardUtil.GenerateStubs then writes one stub file per card in the temporary
        /// folder and calls the lambda with each file path.
        /// </summary>
        public void AttachRalsalioCard(IRibbonControl control) {

            Outlook.Inspector oInspector = null;
            Outlook.MailItem mail = null;

            try {
                oInspector = control.Context as Outlook.Inspector;
                mail = oInspector.CurrentItem as Outlook.MailItem;
                // The early return still runs the finally block, so the Inspector is released even
                // when no mail is found.
                if (mail == null)
                    return;

                IList<string> cards = WPF.Selection.ShowMyCards(System.Windows.Controls.SelectionMode.Extended);

                // File is the lambda's string path parameter, which is why System.IO.File is
                // spelled out in full inside it. Attaching with olByValue copies the file's
                // contents into the message, so deleting the temporary file right afterwards does
                // not affect the attachment.
                CardUtil.GenerateStubs(cards, Env.TemporaryFolder, (Card, File) => {
                    //Attach to Email
                    mail.Attachments.Add(File, Outlook.OlAttachmentType.olByValue, System.Type.Missing, System.Type.Missing);

                    //Delete after create email
                    System.IO.File.Delete(File);
                });
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            } finally {
                if (mail != null) {
                    Marshal.ReleaseComObject(mail);
                    mail = null;
                }

                if (oInspector != null) {
                    Marshal.ReleaseComObject(oInspector);
                    oInspector = null;
                }
            }
        }

        /// <summary>
        /// Same flow as AttachRalsalioCard, but the cards come from ShowOtherCards instead of
        /// ShowMyCards.
        /// </summary>
        public void AttachOtherRalsalioCard(IRibbonControl control) {

            Outlook.Inspector oInspector = null;
            Outlook.MailItem mail = null;

            try {
                oInspector = control.Context as Outlook.Inspector;
                mail = oInspector.CurrentItem as Outlook.MailItem;
                if (mail == null)
                    return;

                IList<string> cards = WPF.Selection.ShowOtherCards(System.Windows.Controls.SelectionMode.Extended);

                CardUtil.GenerateStubs(cards, Env.TemporaryFolder, (Card, File) => {
                    //Attach to Email
                    mail.Attachments.Add(File, Outlook.OlAttachmentType.olByValue, System.Type.Missing, System.Type.Missing);

                    //Delete after create email
                    System.IO.File.Delete(File);
                });
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            } finally {
                if (mail != null) {
                    Marshal.ReleaseComObject(mail);
                    mail = null;
                }

                if (oInspector != null) {
                    Marshal.ReleaseComObject(oInspector);
                    oInspector = null;
                }
            }
        }

        /// <summary>
        /// Forwards the card of the contact open in the active Inspector: forwardcard is passed no
        /// selection, and type "1" makes it read the Inspector.
        /// </summary>
        public void forwardRalsalioCard(IRibbonControl control) {
            forwardcard(null, "1");
        }

        /// <summary>
        /// Forwards the cards of the contacts selected in the active Explorer with type "2", and
        /// only when at least one item is selected. The Selection is released after forwardcard
        /// returns.
        /// </summary>
        public void forwardRalsalioCard2(IRibbonControl control) {

            try {
                if (Globals.ThisAddIn.Application.ActiveExplorer().Selection.Count > 0) {
                    Outlook.Selection oSelection = Globals.ThisAddIn.Application.ActiveExplorer().Selection;
                    if (oSelection != null) {
                        forwardcard(oSelection, "2");

                        Marshal.ReleaseComObject(oSelection);
                        oSelection = null;
                    }
                }
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// Builds a new mail carrying card stubs. It collects "Card Num" values, either from the
        /// Inspector's contact (type "1") or from every contact in selObject (type "2"), looks each
        /// one up in the cards index, writes a stub file per card found and records that card's
        /// cover image path. Both lists then go to Functions.EmbedImageInNewMail. Any other type
        /// value leaves the list of cards empty, so nothing is sent.
        /// </summary>
        private void forwardcard(Outlook.Selection selObject, string type) {

            try {
                List<string> cards = new List<string>();

                Outlook.ContactItem oItem;
                Outlook.UserProperty oProp;

                if (type == "1") {
                    oItem = Globals.ThisAddIn.Application.ActiveInspector().CurrentItem as Outlook.ContactItem;
                    // A contact without the "Card Num" user property adds nothing. In the type "1"
                    // path, that means no mail is built at all.
                    oProp = oItem.UserProperties.Find("Card Num");
                    if (oProp != null) {
                        cards.Add(oProp.Value.ToString());
                        Marshal.ReleaseComObject(oProp);
                        oProp = null;
                    }

                    if (oItem != null) {
                        Marshal.ReleaseComObject(oItem);
                        oItem = null;
                    }
                }
                else if (type == "2") {
                    for (int i = 1; i <= selObject.Count; i++) {
                        // The as-cast gives null for a non-contact item in the selection; such
                        // items are skipped.
                        oItem = selObject[i] as Outlook.ContactItem;
                        if (oItem == null) {
                            continue;
                        }
                        oProp = oItem.UserProperties.Find("Card Num");
                        if (oProp != null) {
                            cards.Add(oProp.Value.ToString());

                            Marshal.ReleaseComObject(oProp);
                            oProp = null;
                        }

                        if (oItem != null) {
                            Marshal.ReleaseComObject(oItem);
                            oItem = null;
                        }
                    }
                }

                List<string> arrAtt = new List<string>();
                List<string> arrEmbeddedImg = new List<string>();

                for (int i = 0; i < cards.Count; i++) {
                    Ralsalio.Card.Base card = null;

                    // A separate index is opened and closed for each card. The using block
                    // disposes it even if the lookup throws.
                    using (CardsIndex index = new CardsIndex()) {
                        index.Open(Env.CardsIndexFolder);
                        card = index.Card(cards[i]);
                        index.Close();
                    }

                    // A card number with no match in the index is skipped. This keeps arrAtt and
                    // arrEmbeddedImg the same length and in the same order, so entry i of one
                    // belongs with entry i of the other.
                    if (card != null) {
                        string filename = Env.TemporaryFolder + "\\" + card.Filename;
                        // Every double quote in the full path becomes an underscore. Example:
                        // folder C:\T and card filename A"B.txt give C:\T\A_B.txt.
                        filename = filename.Replace("\"", "_");
                        arrAtt.Add(filename);

                        // WriteAllText overwrites any earlier file of the same name, so forwarding
                        // the same card twice reuses one path.
                        System.IO.File.WriteAllText(filename, card.ToStub(StubFormat.Embed));

                        //Embed the image in signature
                        string imgFilename = card.CoverImage1.ImageFile(Env.ImagesFolder);
                        // A missing cover image is recorded as "" rather than skipped, which keeps
                        // the image list aligned with the attachment list.
                        if (!System.IO.File.Exists(imgFilename)) {
                            imgFilename = "";
                        }

                        arrEmbeddedImg.Add(imgFilename);

                        card = null;
                    }
                }

                //if arrEmbeddedImg.count is not Zero, then embed image
                if (arrAtt.Count > 0 && arrEmbeddedImg.Count > 0) {
                    Functions function = new Functions();
                    function.EmbedImageInNewMail(arrEmbeddedImg, arrAtt);
                    function = null;

                    arrAtt.Clear();
                    arrAtt = null;
                    arrEmbeddedImg.Clear();
                    arrEmbeddedImg = null;
                }
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        #endregion

        #region function for Signature
        /// <summary>
        /// Collects the names of the signatures that hold a card file
        /// </summary>
        /// <param name="folderPath"></param>
        private void AddSignatureMenuName(string folderPath) {
            // Two passes: first list every "<name> [Ralsalio].htm", then keep only the names whose
            // "<name> [Ralsalio]_files" folder holds at least one card file (Env.FileExtension). An .htm with no
            // such folder adds nothing.
            List<string> folderNames = new List<string>();
            string[] files = Directory.GetFiles(folderPath, "* [Ralsalio].htm");

            foreach (string file in files) {
                string signatureName = Path.GetFileNameWithoutExtension(file);
                // Example: the file "Work [Ralsalio].htm" gives the name "Work".
                // Path.GetFileNameWithoutExtension drops ".htm", and Replace removes the suffix.
                signatureName = signatureName.Replace(" [Ralsalio]", "");
                folderNames.Add(signatureName);
            }

            foreach (string folderName in folderNames) {
                // The pattern has no wildcard of its own, so for an ordinary signature name it
                // matches just the one folder built from that name.
                string[] dirs = Directory.GetDirectories(folderPath, folderName + " [Ralsalio]_files");
                foreach (string dir in dirs) {
                    //check there's a card file
                    string checkingSignatureName = dir.Split(Path.DirectorySeparatorChar).Last();
                    checkingSignatureName = checkingSignatureName.Replace(" [Ralsalio]_files", "");

                    string[] filesInRalsalioFolder = Directory.GetFiles(dir, "*");

                    foreach (string fileInRalsalioFolder in filesInRalsalioFolder) {
                        string strExtension = Path.GetExtension(fileInRalsalioFolder);

                        // Compares the extension exactly, so ".ASTR" is not matched. break
                        // stops after the first hit so each signature is added once.
                        if (strExtension == "." + Env.FileExtension) {
                            // The order in which names are added follows the order of
                            // Directory.GetFiles. That order decides which signature appears on
                            // signature1, signature2 and so on.
                            menu.Add(checkingSignatureName);
                            break;
                        }
                    }
                    filesInRalsalioFolder = null;
                }
                dirs = null;
            }
            folderNames.Clear();
            folderNames = null;
        }

        /// <summary>
        /// Rebuilds menu from GlobalClass.SignatureFolder on every call. For the control
        /// "signature" + n it returns menu[n-1] when n is no more than the number of names, and ""
        /// otherwise. Example: with three names, "signature2" gets menu[1] and "signature5" gets
        /// "". Eleven or more names fall to the last else, so every label is "".
        /// </summary>
        public string GetLabelForSignature(IRibbonControl control) {
            // A fresh list on every call means names from an earlier callback, or a deleted
            // signature, never stay in the menu.
            menu.Clear();
            menu = new List<string>();

            string signatureFolder = GlobalClass.SignatureFolder;

            // A missing signature folder leaves menu empty, and every signature label becomes "".
            if (Directory.Exists(signatureFolder)) {
                AddSignatureMenuName(signatureFolder);
            }

            if (menu.Count == 1) {
                if (control.Id == "signature1") {
                    return menu[0];
                }
                else {
                    return "";
                }
            } else if (menu.Count == 2) {
                if (control.Id == "signature1") {
                    return menu[0];                
                } else if (control.Id == "signature2") {
                    return menu[1];                
                } else {
                    return "";                
                }
            } else if (menu.Count == 3) {
                if (control.Id == "signature1") {
                    return menu[0];
                } else if (control.Id == "signature2") {
                    return menu[1];
                } else if (control.Id == "signature3") {
                    return menu[2];
                } else {
                    return "";
                }
            } else if (menu.Count == 4) {
                if (control.Id == "signature1") {
                    return menu[0];
                } else if (control.Id == "signature2") {
                    return menu[1];
                } else if (control.Id == "signature3") {
                    return menu[2];
                } else if (control.Id == "signature4") {
                    return menu[3];
                } else {
                    return "";
                }
            } else if (menu.Count == 5) {
                if (control.Id == "signature1") {
                    return menu[0];
                } else if (control.Id == "signature2") {
                    return menu[1];
                } else if (control.Id == "signature3") {
                    return menu[2];
                } else if (control.Id == "signature4") {
                    return menu[3];
                } else if (control.Id == "signature5") {
                    return menu[4];
                } else {
                    return "";
                }
            } else if (menu.Count == 6) {
                if (control.Id == "signature1") {
                    return menu[0];
                } else if (control.Id == "signature2") {
                    return menu[1];
                } else if (control.Id == "signature3") {
                    return menu[2];
                } else if (control.Id == "signature4") {
                    return menu[3];
                } else if (control.Id == "signature5") {
                    return menu[4];
                } else if (control.Id == "signature6") {
                    return menu[5];
                } else {
                    return "";
                }
            } else if (menu.Count == 7) {
                if (control.Id == "signature1") {
                    return menu[0];
                } else if (control.Id == "signature2") {
                    return menu[1];
                } else if (control.Id == "signature3") {
                    return menu[2];
                } else if (control.Id == "signature4") {
                    return menu[3];
                } else if (control.Id == "signature5") {
                    return menu[4];
                } else if (control.Id == "signature6") {
                    return menu[5];
                } else if (control.Id == "signature7") {
                    return menu[6];
                } else {
                    return "";
                }
            } else if (menu.Count == 8) {
                if (control.Id == "signature1") {
                    return menu[0];
                } else if (control.Id == "signature2") {
                    return menu[1];
                } else if (control.Id == "signature3") {
                    return menu[2];
                } else if (control.Id == "signature4") {
                    return menu[3];
                } else if (control.Id == "signature5") {
                    return menu[4];
                } else if (control.Id == "signature6") {
                    return menu[5];
                } else if (control.Id == "signature7") {
                    return menu[6];
                } else if (control.Id == "signature8") {
                    return menu[7];
                } else {
                    return "";
                }
            } else if (menu.Count == 9) {
                if (control.Id == "signature1") {
                    return menu[0];
                } else if (control.Id == "signature2") {
                    return menu[1];
                } else if (control.Id == "signature3") {
                    return menu[2];
                } else if (control.Id == "signature4") {
                    return menu[3];
                } else if (control.Id == "signature5") {
                    return menu[4];
                } else if (control.Id == "signature6") {
                    return menu[5];
                } else if (control.Id == "signature7") {
                    return menu[6];
                } else if (control.Id == "signature8") {
                    return menu[7];
                } else if (control.Id == "signature9") {
                    return menu[8];
                } else {
                    return "";
                }
            } else if (menu.Count == 10) {
                if (control.Id == "signature1") {
                    return menu[0];
                } else if (control.Id == "signature2") {
                    return menu[1];
                } else if (control.Id == "signature3") {
                    return menu[2];
                } else if (control.Id == "signature4") {
                    return menu[3];
                } else if (control.Id == "signature5") {
                    return menu[4];
                } else if (control.Id == "signature6") {
                    return menu[5];
                } else if (control.Id == "signature7") {
                    return menu[6];
                } else if (control.Id == "signature8") {
                    return menu[7];
                } else if (control.Id == "signature9") {
                    return menu[8];
                } else if (control.Id == "signature10") {
                    return menu[9];
                } else {
                    return "";
                }
            } else {
                return "";
            }

        }

        /// <summary>
        /// The same rebuild and mapping as GetLabelForSignature, returned as visibility. A control
        /// is shown only when its index is no more than the number of names and there are at most
        /// ten names. Example: with four names, signature1 to signature4 are visible and signature5
        /// to signature10 are hidden.
        /// </summary>
        public bool GetVisibleForSignature(IRibbonControl control) {
            menu.Clear();
            menu = new List<string>();

            string signatureFolder = GlobalClass.SignatureFolder;

            if (Directory.Exists(signatureFolder)) {
                AddSignatureMenuName(signatureFolder);
            }

            // The chain spells out each count from 1 to 10 separately. The rule is "control number
            // n is visible when 1 <= n <= menu.Count <= 10".
            if (menu.Count == 1) {
                if (control.Id == "signature1") {
                    return true;
                }
                else {
                    return false;
                }
            } else if (menu.Count == 2) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else {
                    return false;
                }
            } else if (menu.Count == 3) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else if (control.Id == "signature3") {
                    return true;
                } else {
                    return false;
                }
            } else if (menu.Count == 4) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else if (control.Id == "signature3") {
                    return true;
                } else if (control.Id == "signature4") {
                    return true;
                } else {
                    return false;
                }
            } else if (menu.Count == 5) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else if (control.Id == "signature3") {
                    return true;
                } else if (control.Id == "signature4") {
                    return true;
                } else if (control.Id == "signature5") {
                    return true;
                } else {
                    return false;
                }
            } else if (menu.Count == 6) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else if (control.Id == "signature3") {
                    return true;
                } else if (control.Id == "signature4") {
                    return true;
                } else if (control.Id == "signature5") {
                    return true;
                } else if (control.Id == "signature6") {
                    return true;
                } else {
                    return false;
                }
            } else if (menu.Count == 7) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else if (control.Id == "signature3") {
                    return true;
                } else if (control.Id == "signature4") {
                    return true;
                } else if (control.Id == "signature5") {
                    return true;
                } else if (control.Id == "signature6") {
                    return true;
                } else if (control.Id == "signature7") {
                    return true;
                } else {
                    return false;
                }
            } else if (menu.Count == 8) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else if (control.Id == "signature3") {
                    return true;
                } else if (control.Id == "signature4") {
                    return true;
                } else if (control.Id == "signature5") {
                    return true;
                } else if (control.Id == "signature6") {
                    return true;
                } else if (control.Id == "signature7") {
                    return true;
                } else if (control.Id == "signature8") {
                    return true;
                } else {
                    return false;
                }
            } else if (menu.Count == 9) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else if (control.Id == "signature3") {
                    return true;
                } else if (control.Id == "signature4") {
                    return true;
                } else if (control.Id == "signature5") {
                    return true;
                } else if (control.Id == "signature6") {
                    return true;
                } else if (control.Id == "signature7") {
                    return true;
                } else if (control.Id == "signature8") {
                    return true;
                } else if (control.Id == "signature9") {
                    return true;
                } else {
                    return false;
                }
            } else if (menu.Count == 10) {
                if (control.Id == "signature1") {
                    return true;
                } else if (control.Id == "signature2") {
                    return true;
                } else if (control.Id == "signature3") {
                    return true;
                } else if (control.Id == "signature4") {
                    return true;
                } else if (control.Id == "signature5") {
                    return true;
                } else if (control.Id == "signature6") {
                    return true;
                } else if (control.Id == "signature7") {
                    return true;
                } else if (control.Id == "signature8") {
                    return true;
                } else if (control.Id == "signature9") {
                    return true;
                } else if (control.Id == "signature10") {
                    return true;
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds menu again from disk on click, then calls Functions.AttachHTML with the name
        /// that matches the clicked control. It relies on the folder holding the same signatures as
        /// when the labels were computed, because position n-1 is read afresh.
        /// </summary>
        public void AttachSignature(IRibbonControl control) {
            menu.Clear();
            menu = new List<string>();

            string signatureFolder = GlobalClass.SignatureFolder;

            if (Directory.Exists(signatureFolder)) {
                AddSignatureMenuName(signatureFolder);
            }

            if (menu.Count > 0) {
                Functions f = new Functions();

                // control.Id is tested first in each condition, and && stops early, so menu[k] is
                // read only for the clicked control. An empty name is never passed to AttachHTML.
                if (control.Id == "signature1" && !string.IsNullOrEmpty(menu[0])) {
                    f.AttachHTML(menu[0]);
                } else if (control.Id == "signature2" && !string.IsNullOrEmpty(menu[1])) {
                    f.AttachHTML(menu[1]);
                } else if (control.Id == "signature3" && !string.IsNullOrEmpty(menu[2])) {
                    f.AttachHTML(menu[2]);
                } else if (control.Id == "signature4" && !string.IsNullOrEmpty(menu[3])) {
                    f.AttachHTML(menu[3]);
                } else if (control.Id == "signature5" && !string.IsNullOrEmpty(menu[4])) {
                    f.AttachHTML(menu[4]);
                } else if (control.Id == "signature6" && !string.IsNullOrEmpty(menu[5])) {
                    f.AttachHTML(menu[5]);
                } else if (control.Id == "signature7" && !string.IsNullOrEmpty(menu[6])) {
                    f.AttachHTML(menu[6]);
                } else if (control.Id == "signature8" && !string.IsNullOrEmpty(menu[7])) {
                    f.AttachHTML(menu[7]);
                } else if (control.Id == "signature9" && !string.IsNullOrEmpty(menu[8])) {
                    f.AttachHTML(menu[8]);
                } else if (control.Id == "signature10" && !string.IsNullOrEmpty(menu[9])) {
                    f.AttachHTML(menu[9]);
                }

                f = null;

            }
            return;
        }

        /// <summary>
        /// Shows the signature form modally and centred on the screen. ShowDialog blocks until the
        /// user closes it, and errors go through the usual log and dialog path.
        /// </summary>
        public void OpenSignature(IRibbonControl control) {
            try {
                Ralsalio.Outlook.WinForms.Signature addSignature = new Ralsalio.Outlook.WinForms.Signature();
                addSignature.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                addSignature.ShowDialog();
                addSignature = null;

                
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
            return;
        }

        #endregion

        #region function for Refresh Contacts Info
        /// <summary>
        /// Starts a contact synchronisation through UpdateCard only while
        /// GlobalClass.SyncWindowOpened is false, so a click does nothing while that window is
        /// open.
        /// </summary>
        public void Refresh_ContactsInfo(IRibbonControl control) {
            try {
                if (!GlobalClass.SyncWindowOpened) {
                    UpdateCard card = new UpdateCard();
                    card.Synchronisation(true);
                    card = null;
                }
            } catch (Exception ex) {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dlr = erh.ShowThreadExceptDialog(ex);
                if (dlr == DialogResult.Abort) {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }
        #endregion

        #region functions for Marketplace and Astarticks+
        /// <summary>
        /// Always true, so any control bound to this callback is always enabled in an Inspector.
        /// </summary>
        public bool getMarketPlaceEnabledForInspector(IRibbonControl control) {
           return true;
        }

        /// <summary>
        /// Always true, like getMarketPlaceEnabledForInspector.
        /// </summary>
        public bool getPlusEnabledForInspector(IRibbonControl control) {
           return true;
        }
        #endregion

        #region function for Ralsalio
        /// <summary>
        /// For each selected contact that has a "ShortCode" user property, opens Env.UrlCard
        /// followed by that code through NetUtil.NavigateUrl; for example a code "abc" is appended
        /// directly after Env.UrlCard. Non-contact items and contacts without the property are
        /// skipped silently. Several qualifying contacts open several pages.
        /// </summary>
        public void RalsalioCard(IRibbonControl control) {

            try {

                if (Globals.ThisAddIn.Application.ActiveExplorer().Selection.Count > 0) {
                    for (int count = 1; count <= Globals.ThisAddIn.Application.ActiveExplorer().Selection.Count; count++) {
                        // ActiveExplorer() is called afresh on every pass, for both Count and the
                        // item, so the loop always reads the Explorer that is active at that
                        // moment.
                        object oItem = Globals.ThisAddIn.Application.ActiveExplorer().Selection[count];
                        if (oItem is Outlook.ContactItem) {
                            Outlook.ContactItem oContact = oItem as Outlook.ContactItem;
                            Outlook.UserProperty oProp = oContact.UserProperties.Find("ShortCode");

                            if (oProp != null) {
                                String shortCode = oProp.Value.ToString();

                                NetUtil.NavigateUrl(string.Format("{0}{1}", Env.UrlCard, shortCode));

                                Marshal.ReleaseComObject(oProp);
                                oProp = null;
                            }

                            Marshal.ReleaseComObject(oContact);
                            oContact = null;
                        }
                    }
                }
            } catch (System.Runtime.InteropServices.COMException ex) {
                if (ex.Message.Contains("The Explorer has been closed"))
                {
                    //Explorer was closed on users. So don't show anything to user and don't do anything
                }
                else
                {
                    throw;
                }
                
            }
        }

        #region function for Ralsalio Options - only "Ralsalio Option" has functions
        /// <summary>
        /// Same check-then-launch as SearchRalsalioContact, but passes the argument "Directory".
        /// </summary>
        public void RalsalioBusinessDirectory(IRibbonControl control) {
            if (!System.IO.File.Exists(Env.PlusPath)) {
                System.Windows.Forms.MessageBox.Show(string.Format(@"Can't find {0} ('{1}'). Is Plus installed?", Product.Plus, Env.PlusPath), Product.OutlookAddInR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            System.Diagnostics.Process.Start(Env.PlusPath, "Directory");
        }

        /// <summary>
        /// With items selected, this opens the executable once for each selected contact whose card
        /// is found. With nothing selected, it starts the executable with no argument.
        /// </summary>
        public void RalsalioPlus(IRibbonControl control) {
            int recipCnt = 0;

            try {
                recipCnt = Globals.ThisAddIn.Application.ActiveExplorer().Selection.Count;
            } catch (System.Runtime.InteropServices.COMException ex) {
                if (ex.Message.Contains("The Explorer has been closed"))
                {
                    //Explorer was closed on users. So don't show anything to user and don't do anything
                }
                else
                {
                    throw;
                }
            }

            if(recipCnt > 0)
            {                       
                for (int count = 1; count <= Globals.ThisAddIn.Application.ActiveExplorer().Selection.Count; count++) {
                    object oItem = Globals.ThisAddIn.Application.ActiveExplorer().Selection[count];
                    if (oItem is Outlook.ContactItem) {
                        Outlook.ContactItem oContact = oItem as Outlook.ContactItem;
                        // The "Card Num" value is matched as an exact Lucene term on the "CardId"
                        // field. The argument passed to the executable is the matching card's
                        // ShortCode, not the "Card Num" value itself.
                        Outlook.UserProperty oProp = oContact.UserProperties.Find("Card Num");

                        if (oProp != null) {
                            String shortCode = oProp.Value.ToString();

                            IList<Ralsalio.Card.Base> cards = null;

                            using (CardsIndex index = new CardsIndex())
                            {
                                index.Open(Env.CardsIndexFolder);
                                Query q = new TermQuery(new Term("CardId", shortCode));
                                cards = index.Cards(q);
                                index.Close();
                            }

                            // When no card matches, that contact is skipped with no message, and
                            // the loop moves on to the next selected item.
                            if (cards.Count > 0) {
                                Ralsalio.Card.Base card = cards[0];
                                if (card != null) {
                                    if (!System.IO.File.Exists(Env.PlusPath)) {
                                        System.Windows.Forms.MessageBox.Show(string.Format(@"Can't find {0} ('{1}'). Is Plus installed?", Product.Plus, Env.PlusPath), Product.OutlookAddInR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        // This return leaves the whole method, so any selected
                                        // items after this one are not processed.
                                        return;
                                    }

                                    System.Diagnostics.Process.Start(Env.PlusPath, card.ShortCode);
                                }
                            }
                        }
                        else {
                            // A contact without "Card Num", and a non-contact item in the else
                            // below, each show their own error box. Selecting five such items
                            // shows five boxes.
                            System.Windows.Forms.MessageBox.Show(string.Format("The Item is not a {0} contact item!", Product.Ralsalio), Product.OutlookAddInR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        if (oProp != null) {
                            Marshal.ReleaseComObject(oProp);
                            oProp = null;
                        }

                        if (oContact != null) {
                            Marshal.ReleaseComObject(oContact);
                            oContact = null;
                        }
                    }
                    else {
                        System.Windows.Forms.MessageBox.Show(string.Format("The Item is not a {0} contact item!", Product.Ralsalio), Product.OutlookAddInR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else {
                if (!System.IO.File.Exists(Env.PlusPath)) {
                    System.Windows.Forms.MessageBox.Show(string.Format(@"Can't find {0} ('{1}'). Is Plus installed?", Product.Plus, Env.PlusPath), Product.OutlookAddInR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                System.Diagnostics.Process.Start(Env.PlusPath);
            }
        }
        #endregion
        #endregion

        #endregion

        #region Helpers
        //Read xml file from Embedded file
        private static string GetResourceText(string resourceName) {
            // Scans the assembly's manifest resource names for one equal to resourceName, ignoring
            // case. By default an embedded resource name is the root namespace plus the folder
            // path plus the file name, which is the form GetCustomUI uses. The first match is read
            // to the end as text with StreamReader's default encoding detection. With no match the
            // method returns null.
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i) {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0) {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i]))) {
                        if (resourceReader != null) {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region for reminder and refresh task
        public static int percent = 100;
        #endregion
    }

}
