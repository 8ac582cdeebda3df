/*
 * Ribbon header for a card view that works against a CardControlViewModel taken from its
 * DataContext. Once one is bound, a PropertyChanged handler copies the card's short code into a
 * text block on the dispatcher. The application menu's Account, Help and About items share one
 * auxiliary pane. Clicking an item puts that item's resource template in the pane and highlights
 * the item, and a second click empties the pane again. Opening the menu resets the pane, the
 * highlights and the copy status. The other handlers run the login and logout commands, open
 * account and settings URLs, copy the short code, and toggle a star rating that is saved to the
 * shared database.
 */
using Ralsalio.Card;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Ribbon;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for CardRibbon.xaml
    /// </summary>
    public partial class CardRibbon : UserControl
    {
        #region Properties
        /// <summary>
        /// Stays null until a CardControlViewModel arrives as DataContext, which is why the click
        /// handlers check it before use.
        /// </summary>
        public CardControlViewModel CardControlViewModel { get; private set; }

        /// <summary>
        /// The product named in the About pane.
        /// </summary>
        public static string ProductName { get { return Product.Plus; } }
        #endregion

        #region Constructor

        public CardRibbon()
        {
            InitializeComponent();
        }

        void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type leaves the earlier view model and its subscription
            // as they were.
            if(DataContext is CardControlViewModel)
            {
               
                CardControlViewModel = DataContext as CardControlViewModel;
                // A new handler is attached each time a view model is bound; it acts only on
                // "Card" changes whose new card is not null.
                CardControlViewModel.PropertyChanged += (PropertyChanged_sender, PropertyChanged_e) =>
                {
                    if (PropertyChanged_e.PropertyName == "Card")
                    {

                        if (CardControlViewModel.Card != null)
                        {
                            // Invoke runs the assignment synchronously on the application's
                            // dispatcher thread, so the TextBlock is set on the UI thread
                            // whichever thread raised the change.
                            Application.Current.Dispatcher.Invoke(new Action(()=>
                            {
                                ShortCode.Text = CardControlViewModel.Card.ShortCode;
                            }));
                        }
                    }

                };
                // Binding a view model always collapses the short code panel.
                ShortCodePanel.Visibility = Visibility.Collapsed;

            }
        }

        #endregion

        #region Click Event
        /// <summary>
        /// Toggles the shared pane. Example: the pane shows Account and Help is clicked, so Account
        /// is cleared, the target becomes the Help template, it differs from the captured Account
        /// template, and Help is shown and highlighted. A second Help click finds the captured
        /// template equal to the target and clears it.
        /// </summary>
        void SetAuxiliaryPane(RibbonApplicationMenuItem MenuItem)
        {
            DataTemplate AuxiliaryAccountTemplate = Resources["AuxiliaryAccount"] as DataTemplate;
            DataTemplate AuxiliaryHelpTemplate = Resources["AuxiliaryHelp"] as DataTemplate;
            DataTemplate AuxiliaryAboutTemplate = Resources["AuxiliaryAbout"] as DataTemplate;

            // Must be read before the clears below, because each ClearAuxiliaryPane call sets the
            // pane template to null.
            DataTemplate CurrentAuxiliaryPaneContentTemplate = ApplicationMenu.AuxiliaryPaneContentTemplate;

            if (MenuItem != AccountMenuItem)
                ClearAuxiliaryPane(AccountMenuItem);
            if (MenuItem != HelpMenuItem)
                ClearAuxiliaryPane(HelpMenuItem);
            if (MenuItem != AboutMenuItem)
                ClearAuxiliaryPane(AboutMenuItem);

            DataTemplate TargetAuxiliaryPaneContentTemplate = null;

            if (MenuItem == AccountMenuItem)
                TargetAuxiliaryPaneContentTemplate = AuxiliaryAccountTemplate;
            if (MenuItem == HelpMenuItem)
                TargetAuxiliaryPaneContentTemplate = AuxiliaryHelpTemplate;
            if (MenuItem == AboutMenuItem)
                TargetAuxiliaryPaneContentTemplate = AuxiliaryAboutTemplate;

            if (CurrentAuxiliaryPaneContentTemplate != TargetAuxiliaryPaneContentTemplate)
            {
                ApplicationMenu.AuxiliaryPaneContentTemplate = TargetAuxiliaryPaneContentTemplate;
                MenuItem.Background = MenuItem.PressedBackground;
                MenuItem.BorderBrush = MenuItem.PressedBorderBrush;
                
                return;
            }

            // The same template was already shown, so this click closes the pane.
            ClearAuxiliaryPane(MenuItem);
        }

        /// <summary>
        /// Always empties the shared pane, whichever item is passed, but resets the background and
        /// border of that item only.
        /// </summary>
        void ClearAuxiliaryPane(RibbonApplicationMenuItem MenuItem)
        {
            ApplicationMenu.AuxiliaryPaneContentTemplate = null;
            MenuItem.Background = Brushes.Transparent;
            MenuItem.BorderBrush = Brushes.Transparent;
        }
        

        void LogIn_Click(object sender, RoutedEventArgs e)
        {
            if (CardControlViewModel == null)
                return;

            CardControlViewModel.LoginCommand.Execute(null);
        }
        void LogOut_Click(object sender, RoutedEventArgs e)
        {
            if (CardControlViewModel == null)
                return;

            CardControlViewModel.LogOutCommand.Execute(null);
        }

        void ShortCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CardControlViewModel == null)
                return;
            // The status text stays "Copied!" until the menu is next opened.
            Clipboard.SetData(DataFormats.Text, CardControlViewModel.Card.ShortCode);
            ShortCodeStatus.Text = "Copied!";
        }
        /// <summary>
        /// Each time the menu opens it starts with an empty pane, no item highlighted and blank
        /// status text.
        /// </summary>
        void RibbonApplicationMenu_DropDownOpened(object sender, EventArgs e)
        {
            ShortCodeStatus.Text = "";

            ClearAuxiliaryPane(AccountMenuItem);
            ClearAuxiliaryPane(HelpMenuItem);
            ClearAuxiliaryPane(AboutMenuItem);

        }

        void Account_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetAuxiliaryPane(AccountMenuItem);
            // Marking the preview event handled keeps the press from reaching the menu item's own
            // mouse handling, so the press only toggles the pane.
            e.Handled = true;
            
        }
        void Help_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetAuxiliaryPane(HelpMenuItem);
            e.Handled = true;
        }
        void About_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetAuxiliaryPane(AboutMenuItem);
            e.Handled = true;
        }
        void MyAccount_Click(object sender, RoutedEventArgs e)
        {
            NetUtil.NavigateUrl(Env.UrlMyAccount);
        }
        void MySettings_Click(object sender, RoutedEventArgs e)
        {
            NetUtil.NavigateUrl(Env.UrlMySettings);
        }
        /// <summary>
        /// A star's Tag holds its number. Example: the rating is 3, so clicking star 3 sets it to
        /// null and clicking star 4 sets it to 4.
        /// </summary>
        void RatingsStar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContentControl RatingsStar = (ContentControl)sender;

            if (CardControlViewModel != null && CardControlViewModel.Card != null && CardControlViewModel.Card.Meta != null && RatingsStar != null && RatingsStar.Tag != null)
            {
                int convertedTag = 0;
                if (CardControlViewModel.Card.Meta.Rating.HasValue
                    && int.TryParse(RatingsStar.Tag.ToString(), out convertedTag)
                    && CardControlViewModel.Card.Meta.Rating.Value == Convert.ToInt16(RatingsStar.Tag))
                {
                    CardControlViewModel.Card.Meta.Rating = null;
                }
                else
                {
                    CardControlViewModel.Card.Meta.Rating = Convert.ToInt16(RatingsStar.Tag);
                }

                // Saves only when the guard above allowed the update.
                CardControlViewModel.Card.SaveMeta(SqlUtil.SharedDatabase);
            }
            
        }
        #endregion
    }
}
