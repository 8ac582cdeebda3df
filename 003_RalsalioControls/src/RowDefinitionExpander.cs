/*
 * An Expander that resizes the Grid row holding it. On Loaded it finds the nearest ancestor Grid,
 * takes the row given by the expander's own Grid.Row, and remembers that row's rendered height.
 * Expanding, collapsing or reloading then sets the row to that remembered height or to a folded
 * height.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    public class RowDefinitionExpander : Expander
    {
        private Grid Grid
        {
            get;
            set;
        }

        private RowDefinition RowDefinition
        {
            get;
            set;
        }

        private GridLength OriginalHeight
        {
            get;
            set;
        }

        private double FoldedHeight
        {
            get;
            set;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.Expanded += new RoutedEventHandler(RowDefinitionExpander_Expanded);
            this.Collapsed += new RoutedEventHandler(RowDefinitionExpander_Collapsed);
            this.Loaded += new RoutedEventHandler(RowDefinitionExpander_Loaded);
        }

        /// <summary>
        /// A collapsed-visibility expander gets OriginalHeight rather than the folded height.
        /// Before Loaded has found a row, this does nothing.
        /// </summary>
        private void RowExpand()
        {
            if (RowDefinition == null) return;

            if (this.IsExpanded || this.Visibility == Visibility.Collapsed)
            {
                this.RowDefinition.Height = this.OriginalHeight;
            }
            else
            {
                this.RowDefinition.Height = new GridLength(FoldedHeight);
            }
        }

        /// <summary>
        /// Walks logical Parent links upward and returns the first Grid, or null once the top of
        /// the tree is reached.
        /// </summary>
        private Grid FindGrid(FrameworkElement Control)
        {
            if (Control.Parent == null) return null;
            if (Control.Parent is Grid) return Control.Parent as Grid;
            return FindGrid(Control.Parent as FrameworkElement);
        }

        private void RowDefinitionExpander_Loaded(object sender, RoutedEventArgs e)
        {
            Grid = FindGrid(this);
            if (Grid != null)
            {
                if (Grid.RowDefinitions.Count > 0)
                {

                    // The height is captured on first load, since previousRow starts null, or when
                    // the row changes, or while expanded. A reload while folded keeps the old
                    // value, because ActualHeight would then be the folded size. The captured
                    // value is a fixed pixel height even if the row was Auto or star.
                    var previousRow = RowDefinition;
                    RowDefinition = Grid.RowDefinitions[Grid.GetRow(this)];
                    if (this.IsExpanded || RowDefinition != previousRow)
                    {
                        OriginalHeight = new GridLength(RowDefinition.ActualHeight);
                    }
                }
            }

            // For example, a top margin of 5 with a Height of 25 folds to 30; if OriginalHeight is
            // 20, FoldedHeight is lowered to 20, so folding never makes the row taller.
            FoldedHeight = Margin.Top + Height;
            if (OriginalHeight.Value < FoldedHeight)
            {
                FoldedHeight = OriginalHeight.Value;
            }

            if (!WpfUtil.IsInDesignMode) RowExpand();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
        }

        private void RowDefinitionExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (!WpfUtil.IsInDesignMode) RowExpand();
        }

        private void RowDefinitionExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (!WpfUtil.IsInDesignMode) RowExpand();
        }
    }
}
