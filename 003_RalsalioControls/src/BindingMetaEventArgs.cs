using System;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Carries the binding metadata of a tree view item; the argument of BindingMetaEventHandler.
    /// </summary>
    public class BindingMetaEventArgs : EventArgs
    {
        public BindingMeta BindingMeta { get; private set; }

        public BindingMetaEventArgs(BindingMeta BindingMeta)
        {
            this.BindingMeta = BindingMeta;
        }
    }
}
