using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Ralsalio.Card;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for InfoCondensed.xaml
    /// </summary>
    public partial class InfoCondensed : UserControl, IReusableTidy
    {
        private CardViewModel CardViewModel { get; set; }
        public bool Replacement { get; set; }
        private readonly List<Inline> priceHeadingInlines;
        private readonly List<Inline> priceInlines;

        public InfoCondensed()
        {
            InitializeComponent();
            Replacement = false;
            priceHeadingInlines = new List<Inline>(PriceHeading.Inlines);
            priceInlines = new List<Inline>(Price.Inlines);
        }

        /// <summary>
        /// Each Exact or Maximum price drops the heading colon and the separate value run. Only a
        /// Negotiable price keeps the negotiable text. The original inlines are restored first, so running
        /// it twice on the same card has no further effect.
        /// </summary>
        public void Tidy()
        {
            if ((CardViewModel != null) && (CardViewModel.Card is Info))
            {
                Info info = CardViewModel.Card as Info;
                PriceHeading.Inlines.Clear();
                PriceHeading.Inlines.AddRange(priceHeadingInlines);
                Price.Inlines.Clear();
                Price.Inlines.AddRange(priceInlines);
                if ((info.PriceType == InfoPriceType.Exact) || (info.PriceType == InfoPriceType.Maximum))
                {
                    PriceHeading.Inlines.Remove(PriceColon);
                    Price.Inlines.Remove(PriceValue);
                }
                if (info.PriceType != InfoPriceType.Negotiable)
                    Price.Inlines.Remove(PriceNegotiable);
            }
        }
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is CardViewModel)
            {
                CardViewModel = DataContext as CardViewModel;
                // A replacement control skips tidying on its first assignment, when OldValue is
                // null, and tidies only on later DataContext changes.
                if (!Replacement || (e.OldValue != null))
                    Tidy();
            }
        }
    }
}
