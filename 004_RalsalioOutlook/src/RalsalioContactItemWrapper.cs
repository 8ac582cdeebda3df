using System;
using System.Windows.Forms;
using NLog;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace Ralsalio.Outlook
{
    /// <summary>
    /// Wrapper for the three Ralsalio card message classes. Its hooks are empty, so inspector
    /// events lead to no action.
    /// </summary>
    internal class RalsalioContactItemWrapper : InspectorWrapper
    {
        
        private Logger Log = LogManager.GetCurrentClassLogger();
        private GlobalErrorHandler erh = new GlobalErrorHandler();

        public RalsalioContactItemWrapper(Inspector inspector)
            : base(inspector)
        {
        }

        public ContactItem Item { get; private set; }

        protected override void Initialize()
        {
        }

        protected override void Close()
        {
        }

    }
}
