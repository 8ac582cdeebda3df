using System.Windows;
using System.Windows.Controls;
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

        public InfoCondensed()
        {
            InitializeComponent();
            Replacement = false;
        }

        /// <summary>
        /// Each Exact or Maximum price drops the heading colon and the separate value run. Only a
        /// Negotiable price keeps the negotiable text. Removed inlines are not restored, so running
        /// it twice on the same card has no further effect.
        /// </summary>
        public void Tidy()
        {
            if ((CardViewModel != null) && (CardViewModel.Card is Info))
            {
                Info info = CardViewModel.Card as Info;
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
