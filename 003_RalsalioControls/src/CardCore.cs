/*
 * Declares the void handler signature for events passing CardEventArgs.
 */
namespace Ralsalio.Controls
{
    public delegate void CardEventHandler(object sender, CardEventArgs e);
}
