/*
 * Backs the card directory screen: it holds the search results, a high-priority message and the
 * ribbon's minimised state, and exposes commands that open or email cards. The constructor must
 * get both the results and the messenger; it listens for messages sent under ExceptionMessage,
 * gives the results the same messenger, and handles each completed search. After a search, the
 * card index is read and matching result cards are marked as no longer in preview. Opening cards
 * sends messages through the messenger, while emailing calls CardUtil directly.
 */
using Ralsalio.Card;
using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    public class DirectoryViewModel : BaseViewModel
    {
        public const string DefaultMode = "Searching";
        private MessageViewModel mMessage;
        private bool mRibbonIsMinimised;

        /// <summary>
        /// The results of searching the directory which will be listed in the main area
        /// </summary>
        public DirectoryResultsViewModel DirectoryResults
        {
            get;
            private set;
        }

        /// <summary>
        /// High-priority message that interrupts the user from fixing a problem or
        /// notifying of some risk e.g. corrupt index, search problems.
        /// </summary>
        public MessageViewModel Message
        {
            get
            {
                return this.mMessage;
            }
            set
            {
                // Comparing references means setting the same instance again raises no change
                // notification.
                if (this.mMessage != value)
                {
                    this.mMessage = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }

        public bool RibbonIsMinimised
        {
            get
            {
                return this.mRibbonIsMinimised;
            }
            set
            {
                if (this.mRibbonIsMinimised != value)
                {
                    this.mRibbonIsMinimised = value;
                    this.RaisePropertyChanged("RibbonIsMinimised");
                }
            }
        }

        private RelayCommand<string> mOpenCardCommand;
        public ICommand OpenCardCommand
        {
            get
            {
                if (this.mOpenCardCommand == null)
                {
                    // The command is built on first read and reused, so every binding gets the
                    // same instance; with no can-execute check, a null parameter is forwarded as
                    // is.
                    this.mOpenCardCommand = new RelayCommand<string>((p) =>
                    {
                        // If no messenger is set, the request is dropped without error.
                        if (this.Messenger != null)
                        {
                            this.Messenger.NotifyColleagues("OpenCard", p);
                        }
                    });
                }
                return this.mOpenCardCommand;
            }
        }

        private RelayCommand<IList<string>> mOpenCardsCommand;
        public ICommand OpenCardsCommand
        {
            get
            {
                if (this.mOpenCardsCommand == null)
                {
                    this.mOpenCardsCommand = new RelayCommand<IList<string>>((p) =>
                    {
                        if (this.Messenger != null)
                        {
                            this.Messenger.NotifyColleagues("OpenCards", p);
                        }
                    }, (p) =>
                    {
                        // Disabled for a null or empty list, so bound controls grey out until at
                        // least one card is chosen.
                        return p != null && p.Count > 0;
                    });
                }
                return this.mOpenCardsCommand;
            }
        }

        private RelayCommand<IList<CardViewModel>> mEmailCardsCommand;
        public ICommand EmailCardsCommand
        {
            get
            {
                if (mEmailCardsCommand == null)
                {
                    mEmailCardsCommand = new RelayCommand<IList<CardViewModel>>((p) =>
                    {
                        // Entries whose Card is null are skipped, so only real cards reach
                        // EmailStubs along with the temporary folder.
                        CardUtil.EmailStubs(p
                            .Where(CardViewModel => CardViewModel.Card != null)
                            .Select(CardViewModel => CardViewModel.Card)
                            .ToList(), Env.TemporaryFolder);
                    }, (p) =>
                    {
                        return p != null && p.Count > 0;
                    });
                }
                return this.mEmailCardsCommand;
            }
        }

        public DirectoryViewModel(DirectoryResultsViewModel DirectoryResults, MvvmFoundation.Wpf.Messenger Messenger)
        {
            if (DirectoryResults == null)
            {
                throw new System.ArgumentNullException("DirectoryResults");
            }
            if (Messenger == null)
            {
                throw new System.ArgumentNullException("Messenger");
            }

            // Any colleague that sends a MessageViewModel under this key replaces Message, which
            // raises Message so the view shows it.
            Messenger.Register<MessageViewModel>(ExceptionMessage, (p) =>
            {
                this.Message = p;
            });

            this.DirectoryResults = DirectoryResults;
            this.Messenger = Messenger;
            // Sharing the messenger lets the results send to the same colleagues as this view
            // model.
            this.DirectoryResults.Messenger = Messenger;

            // Indexed cards are marked after every completed search, so each new result set is
            // checked.
            this.DirectoryResults.SearchComplete += (object DirectoryResultSender, EventArgs DirectoryResultsArgs) =>
            {
                this.MarkIndexedCards();
            };
        }

        /// <summary>
        /// Find out which cards are in the index and mark them as such.
        /// </summary>
        private void MarkIndexedCards()
        {
            // With no results, the index is never opened.
            if (this.DirectoryResults.Cards == null)
            {
                return;
            }

            IList<string> ShortCodes = new List<string>();
            // The using block disposes the index once the short codes are read, before any card is
            // changed.
            using (CardsIndex CardIndex = new CardsIndex())
            {
                CardIndex.Open(Env.CardsIndexFolder);
                ShortCodes = CardIndex.DistinctShortCodes();
            }

            // For example, with index codes "A1" and "B2" and result cards coded "A1" and "C3"
            // plus one with a null Card, only the "A1" card matches.
            IEnumerable<CardViewModel> MatchingCards = this.DirectoryResults.Cards.Where(CardViewModel => CardViewModel.Card != null && ShortCodes.Contains(CardViewModel.Card.ShortCode));
            foreach (CardViewModel CardViewModel in MatchingCards)
            {
                // Cards not in the index are left as they are; this never sets IsPreview back to
                // true.
                CardViewModel.Card.Audit.IsPreview = false;
            }
        }
    }
}
