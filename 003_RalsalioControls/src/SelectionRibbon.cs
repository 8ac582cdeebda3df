using System.Windows.Controls.Ribbon;

namespace Ralsalio.Controls
{
    /// <summary>
    /// The ribbon of the card selection dialog; IsMinimised is the ribbon's IsMinimized under the
    /// name the hosts keep in their settings.
    /// </summary>
    public class SelectionRibbon : Ribbon
    {
        public bool IsMinimised
        {
            get { return IsMinimized; }
            set { IsMinimized = value; }
        }
    }
}
