/*
 * Abstract base for wrappers around one Outlook inspector. Its virtual hooks for inspector events
 * all have empty bodies, and subclasses override the ones they need. GetWrapperFor reads the
 * current item's MessageClass by late binding and chooses the wrapper type from it: a plain
 * contact, one of three Ralsalio card classes, or null for anything else. GetMailWrapperFor always
 * returns a mail wrapper without checking the item.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using Microsoft.Exchange.WebServices.Data;
using ExchangeData = Microsoft.Exchange.WebServices.Data;


namespace Ralsalio.Outlook
{
    internal abstract partial class InspectorWrapper
    {
        
        public Guid Id { get; private set; }

        public Inspector Inspector { get; private set; }

        public event InspectorWrapperClosedEventHandler Closed;

        protected virtual void Initialize()
        {
        }

        protected virtual void PageChange(ref string ActivePageName)
        {
        }

        protected virtual void BeforeSize(ref bool Cancel)
        {
        }

        protected virtual void BeforeMove(ref bool Cancel)
        {
        }

        protected virtual void BeforeMinimize(ref bool Cancel)
        {
        }

        protected virtual void BeforeMaximize(ref bool Cancel)
        {
        }

        protected virtual void Deactivate()
        {
        }

        protected virtual void Activate()
        {
        }

        protected virtual void Close()
        {
        }

        
        public static InspectorWrapper GetWrapperFor(Inspector inspector)
        {
            
            Explorer explorer = Globals.ThisAddIn.Application.ActiveExplorer();
            
            // CurrentItem is typed as object, so MessageClass is read through reflection, which
            // works for any item type. If the value is not a string, `as` gives null and the
            // method returns null.
            string MessageClass = inspector.CurrentItem.GetType().InvokeMember("MessageClass", System.Reflection.BindingFlags.GetProperty, null, inspector.CurrentItem, null) as string;

            if (explorer != null)
            {
                //すぐにQuitできるようにするため追加したもの
                Marshal.ReleaseComObject(explorer);
                explorer = null;
            }

            // The match is exact and case-sensitive, so a class such as "IPM.Contact.Other"
            // matches no branch.
            if (MessageClass == "IPM.Contact")
            {
                return new ContactItemWrapper(inspector);
            }
            else if (MessageClass == "IPM.Contact.Ralsalio.BusinessCard" ||
                MessageClass == "IPM.Contact.Ralsalio.ListCard" ||
                MessageClass == "IPM.Contact.Ralsalio.PersonalCard")
            {
                return new RalsalioContactItemWrapper(inspector);
            }

            // Callers must handle null for every other message class.
            return null;
        }

        /// <summary>
        /// No message-class check is made here.
        /// </summary>
        public static InspectorWrapper GetMailWrapperFor(Inspector inspector)
        {
            return new MailItemWrapper(inspector);
        }

        /// <summary>
        /// Only sets WindowState to normal, which restores a minimized or maximized window; the
        /// argument can be any inspector.
        /// </summary>
        public void SetInspector(Inspector inspector)
        {
            inspector.WindowState = OlWindowState.olNormalWindow;
        }
    }
}
