/*
 * A ScrollViewer subclass with read-only width and height properties. Each one subtracts a system
 * scroll bar thickness from the control's size and never returns less than zero.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    class ScrollViewer : System.Windows.Controls.ScrollViewer
    {
        public double VisibleWidth
        {
            get
            {
                double result = 0;
                // The width uses the horizontal bar's height, and the fallback to Width covers the
                // case before layout, when ActualWidth is 0. For example, an ActualWidth of 300
                // with a resource value of 17 gives 283.
                double scrollBarWidth = double.Parse(FindResource(SystemParameters.HorizontalScrollBarHeightKey).ToString());
                if (ActualWidth != 0)
                {
                    result = ActualWidth - scrollBarWidth;
                }
                else
                {
                    result = Width - scrollBarWidth;
                }

                if (result < 0) result = 0;
                return result;
            }
        }

        public double VisibleHeight
        {
            get
            {
                double result = 0;
                // Mirrors VisibleWidth, subtracting the vertical bar's width from ActualHeight, or
                // from Height before layout.
                double scrollBarHeight = double.Parse(FindResource(SystemParameters.VerticalScrollBarWidthKey).ToString());
                if (ActualHeight != 0)
                {
                    result = ActualHeight - scrollBarHeight;
                }
                else
                {
                    result = Height - scrollBarHeight;
                }

                if (result < 0) result = 0;
                return result;
            }
        }
    }
}
