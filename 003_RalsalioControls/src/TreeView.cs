/*
 * Declares the void handler signature for events passing BindingMetaEventArgs.
 */
namespace Ralsalio.Controls
{
    public delegate void BindingMetaEventHandler(object sender, BindingMetaEventArgs e);
}
