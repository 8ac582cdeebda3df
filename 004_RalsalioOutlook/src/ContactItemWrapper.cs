/*
 * Wraps an Outlook inspector that shows a plain contact item. The constructor only hands the
 * inspector to the base class. The Initialize, Close and BeforeSize overrides and all the Item_
 * handlers have empty bodies, so an instance adds no behaviour of its own. The Item property has a
 * private setter and is not assigned anywhere in this file.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using Microsoft.Exchange.WebServices.Data;
using ExchangeData = Microsoft.Exchange.WebServices.Data;

using NLog;

namespace Ralsalio.Outlook
{
    internal class ContactItemWrapper : InspectorWrapper
    {
        
        /// <summary>
        /// The logger and error handler are created per instance, but nothing in this class calls
        /// them.
        /// </summary>
        private Logger Log = LogManager.GetCurrentClassLogger();
        private GlobalErrorHandler erh = new GlobalErrorHandler();

        

        public ContactItemWrapper(Inspector inspector)
            : base(inspector)
        {}




        /// <summary>
        /// Item keeps its default of null here, because this file never assigns it.
        /// </summary>
        public ContactItem Item { get; private set; }

        protected override void Initialize()
        {
        }

        // Item 関連イベント

        private void Item_Write(ref bool Cancel)
        {}

        //★ ---------------------------------
        //★ outlookアイテムクローズイベント
        //★ ---------------------------------
        protected override void Close()
        {
        }

        protected override void BeforeSize(ref bool Cancel)
        {}

        private void Item_PropertyChange(string Cancel)
        {}

        private void Item_BeforeRead()
        {}

        private void Item_Read()
        {}

        private void Item_CustomAction(object Action, object Response, ref bool Cancel)
        {}

        private void Item_CustomPropertyChange(string Name)
        {}

    }
}
