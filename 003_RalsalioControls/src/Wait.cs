using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    /// <summary>
    /// The busy indicator of the wait pane: a running progress bar under a "Please wait" text.
    /// </summary>
    public class Wait : UserControl
    {
        public Wait()
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = "Please wait...", HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 160, Height = 12 });
            Content = panel;
        }
    }
}
