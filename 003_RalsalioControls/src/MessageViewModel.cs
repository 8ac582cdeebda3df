using MvvmFoundation.Wpf;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Represents a message or status to be displayed to a user. A risk
    /// with this approach is that the same VM is shown across multiple
    /// devices and therefore a command to update the Message property
    /// is ineffective as the exception is not read by one instance.
    /// To overcome this always ensure this object is not set to null;
    /// instead set properties to null or empty string to hide.
    /// </summary>
    public class MessageViewModel : BaseViewModel
    {
        /// <summary>
        /// Command text callers can pass as the Action of a custom message.
        /// </summary>
        public const string CloseMessage = "Close";

        private string mMessage;
        private System.Exception mException;
        private InfoBarStatus mStatus;
        private string mAction;
        private bool mNoDressing;

        public string Message
        {
            get
            {
                return this.mMessage;
            }

            set
            {
                // Setters raise a change only when the value really changes, so assigning the same
                // value again does not re-notify bindings.
                if (this.mMessage != value)
                {
                    this.mMessage = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }

        public System.Exception Exception
        {
            get
            {
                return this.mException;
            }

            set
            {
                if (this.mException != value)
                {
                    this.mException = value;
                    // Raised under the shared ExceptionMessage name rather than "Exception".
                    this.RaisePropertyChanged(BaseViewModel.ExceptionMessage);
                }
            }
        }

        public InfoBarStatus Status
        {
            get
            {
                return this.mStatus;
            }
            set
            {
                if (this.mStatus != value)
                {
                    this.mStatus = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }

        public string Action
        {
            get
            {
                return this.mAction;
            }
            set
            {
                if (this.mAction != value)
                {
                    this.mAction = value;
                    this.RaisePropertyChanged("Action");
                }
            }
        }

        /// <summary>
        /// Close is shown by default. Nothing in this class resets it, so a hidden close stays
        /// hidden for later messages.
        /// </summary>
        private bool mShowClose = true;
        public bool ShowClose
        {
            get { return this.mShowClose; }
            set
            {
                if (this.mShowClose != value)
                {
                    this.mShowClose = value;
                    this.RaisePropertyChanged("ShowClose");
                }
            }
        }

        /// <summary>
        /// Stays false after HideStackTrace until an overload that takes an exception sets it back
        /// to true.
        /// </summary>
        private bool mShowStackTrace = true;
        public bool ShowStackTrace
        {
            get { return this.mShowStackTrace; }
            set
            {
                if (this.mShowStackTrace != value)
                {
                    this.mShowStackTrace = value;
                    this.RaisePropertyChanged("ShowStackTrace");
                }
            }
        }

        /// <summary>
        /// True indicates a message that does not need to draw attention. False indicates
        /// it should be coloured red or similar. Usually the message will have self-explanatory
        /// coloring e.g. error = red/orange, warning = red/yellow, info=blue and status=green
        /// </summary>
        public bool NoDressing
        {
            get
            {
                return this.mNoDressing;
            }
            set
            {
                if (this.mNoDressing != value)
                {
                    this.mNoDressing = value;
                    this.RaisePropertyChanged("NoDressing");
                }
            }
        }

        private RelayCommand mCloseCommand;
        public ICommand CloseCommand
        {
            get
            {
                // Created once and cached, so every binding gets the same command instance.
                if (this.mCloseCommand == null)
                {
                    this.mCloseCommand = new RelayCommand(() =>
                    {
                        // Only the text is cleared. Status, Action and Exception keep their
                        // values, and the object itself stays non-null as the class summary
                        // requires.
                        this.Message = null;
                    });
                }
                return this.mCloseCommand;
            }
        }

        private RelayCommand mCopyMessageCommand;
        public ICommand CopyMessageCommand
        {
            get
            {
                if (this.mCopyMessageCommand == null)
                {
                    this.mCopyMessageCommand = new RelayCommand(() =>
                    {
                        // With Message "Disk full" and an exception, this copies "Disk full\nStack
                        // Trace:\n" followed by the trace. Without a message, the text starts at
                        // "Stack Trace:".
                        StringBuilder Builder = new StringBuilder();
                        if (Message != null)
                        {
                            Builder.Append(Message);
                        }
                        if (Exception != null)
                        {
                            // The newline is added only between two parts, so no blank first line
                            // appears when Message is null or empty.
                            if (Builder.Length > 0)
                            {
                                Builder.Append("\n");
                            }
                            // StackTrace is null for an exception that was never thrown, and
                            // string.Format then writes nothing after the heading.
                            Builder.Append(string.Format("Stack Trace:\n{0}", Exception.StackTrace));
                        }
                        Clipboard.SetText(Builder.ToString());
                    });
                }
                return this.mCopyMessageCommand;
            }
        }

        /// <summary>
        /// Create a new empty messageviewmodel.
        /// </summary>
        public MessageViewModel()
            : base()
        {
        }

        /// <summary>
        /// Show a info level message.
        /// </summary>
        public MessageViewModel Info(string Message)
        {
            // This overload leaves Exception and ShowStackTrace as they were. A stack trace from
            // an earlier call can therefore still show under this message.
            this.Status = Controls.InfoBarStatus.Info;
            this.Message = Message;
            // Clears any action left over from an earlier Custom call.
            this.Action = null;
            return this;
        }

        /// <summary>
        /// Show a info level message.
        /// </summary>
        public MessageViewModel Info(string Message, System.Exception Exception)
        {
            this.Status = Controls.InfoBarStatus.Info;
            this.Message = Message;
            this.Exception = Exception;
            // A new exception always makes its trace visible again. Call HideStackTrace after this
            // to suppress it.
            this.ShowStackTrace = true;
            this.Action = null;
            return this;
        }

        /// <summary>
        /// Show a warning level message.
        /// </summary>
        public MessageViewModel Warn(string Message)
        {
            // Like Info(string), this leaves any earlier Exception in place.
            this.Status = Controls.InfoBarStatus.Warning;
            this.Message = Message;
            this.Action = null;
            return this;
        }

        /// <summary>
        /// Show a warning level message.
        /// </summary>
        public MessageViewModel Warn(string Message, System.Exception Exception)
        {
            this.Status = Controls.InfoBarStatus.Warning;
            this.Message = Message;
            this.Exception = Exception;
            this.ShowStackTrace = true;
            this.Action = null;
            return this;
        }

        /// <summary>
        /// Show a error level message.
        /// </summary>
        public MessageViewModel Error(string Message)
        {
            // Like Info(string), this leaves any earlier Exception in place.
            this.Status = Controls.InfoBarStatus.Error;
            this.Message = Message;
            this.Action = null;
            return this;
        }

        /// <summary>
        /// Show a error level message.
        /// </summary>
        public MessageViewModel Error(string Message, System.Exception Exception)
        {
            this.Status = Controls.InfoBarStatus.Error;
            this.Message = Message;
            this.Exception = Exception;
            this.ShowStackTrace = true;
            this.Action = null;
            return this;
        }

        public MessageViewModel Custom(string Message, InfoBarStatus Status, string Action)
        {
            // Unlike the other overloads, this one sets Action to the given value, which may be
            // null.
            this.Status = Status;
            this.Message = Message;
            this.Action = Action;
            return this;
        }

        /// <summary>
        /// Exception is assigned even when null, which clears a previous one. ShowStackTrace is
        /// still set to true.
        /// </summary>
        public MessageViewModel Custom(string Message, System.Exception Exception, InfoBarStatus Status, string Action)
        {
            this.Status = Status;
            this.Message = Message;
            this.Exception = Exception;
            this.Action = Action;
            this.ShowStackTrace = true;
            return this;
        }

        /// <summary>
        /// Returns this so it can be chained, as in Error(text, ex).HideStackTrace().
        /// </summary>
        public MessageViewModel HideStackTrace()
        {
            this.ShowStackTrace = false;
            return this;
        }
    }
}
