/*
 * Provides a bindable view-model base with a settable Messenger and a set of parameterized
 * commands that derived view models share. The string constants are message keys that derived
 * classes send through the Messenger. Each command is created the first time its property is read
 * and then kept in a private field, so every binding reuses the same instance. The commands pass
 * their string or Base parameter on to Util, NetUtil or the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralsalio.Card;
using MvvmFoundation.Wpf;

namespace Ralsalio.Controls
{
    public class BaseViewModel :  ObservableObject
    {
        /// <summary>
        /// SubscriptionViewModel sends ExceptionMessage with a MessageViewModel payload, and sends
        /// ClearExceptionMessage with no payload before it starts work.
        /// </summary>
        public const string ExceptionMessage = "Exception";
        public const string ClearExceptionMessage = "ClearException";
        public const string InfoMessage = "Info";
        public const string ClearInfoMessage = "ClearInfo";
        private Messenger mMessenger;

        public Messenger Messenger
        {
            get { return mMessenger; }
            set
            {
                // Assigning the same messenger again raises no notification, so bindings are not
                // refreshed for nothing.
                if (mMessenger != value)
                {
                    mMessenger = value;
                    RaisePropertyChanged("Messenger");
                }
            }
        }

        #region Commands
        private RelayCommand<string> mHelpCommand;
        private RelayCommand<string> mNavigateUrlCommand;
        private RelayCommand<string> mNavigateShortCodeCommand;
        private RelayCommand<Base> mRedirectCardCommand;
        private RelayCommand<Base> mRedirectCardUrlCommand;
        private RelayCommand<string> mCopyCommand;
        public ICommand HelpCommand
        {
            get
            {
                // Built on first read and cached, so every binding gets the same command object.
                // The other command properties here follow the same pattern.
                if (mHelpCommand == null)
                {
                    mHelpCommand = new RelayCommand<string>(p => { Util.Help(p); });
                }
                return mHelpCommand;
            }
        }
        public ICommand NavigateUrlCommand
        {
            get
            {
                if (mNavigateUrlCommand == null)
                {
                    mNavigateUrlCommand = new RelayCommand<string>(p => { NetUtil.NavigateUrl(p); });
                }
                return mNavigateUrlCommand;
            }
        }
        public ICommand NavigateShortCodeCommand
        {
            get
            {
                if (mNavigateShortCodeCommand == null)
                {
                    // Builds a card address from Env.UrlCard (which ends in "/") and the short code,
                    // for example "code1" gives UrlCard + "code1". A null parameter throws here.
                    mNavigateShortCodeCommand = new RelayCommand<string>(p => { NetUtil.NavigateUrl(string.Format("{0}{1}", Env.UrlCard, p.ToString())); });
                }
                return mNavigateShortCodeCommand;
            }
        }
        public ICommand RedirectCardCommand
        {
            get
            {
                if (mRedirectCardCommand == null)
                {
                    // The parameter must be a non-null Base, because its RalsalioUrl is read
                    // directly.
                    mRedirectCardCommand = new RelayCommand<Base>(p => { NetUtil.RedirectUrl(p, p.RalsalioUrl, false); });
                }
                return mRedirectCardCommand;
            }
        }        
        public ICommand RedirectCardUrlCommand
        {
            get
            {
                if (mRedirectCardUrlCommand == null)
                {
                    // Works like RedirectCardCommand but redirects to the card's Url rather than
                    // its RalsalioUrl. The parameter must likewise be a non-null Base.
                    mRedirectCardUrlCommand = new RelayCommand<Base>(p => { NetUtil.RedirectUrl(p, p.Url, false); });
                }
                return mRedirectCardUrlCommand;
            }
        }
        public ICommand CopyCommand
        {
            get
            {
                if (mCopyCommand == null)
                {
                    // Puts the bound string on the system clipboard. Clipboard.SetText throws
                    // ArgumentNullException when the parameter is null.
                    mCopyCommand = new RelayCommand<string>(p => { Clipboard.SetText(p); });
                }
                return mCopyCommand;
            }
        }
        #endregion
    }
}
