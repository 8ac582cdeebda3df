/*
 * Keeps two mutually exclusive display flags, StatusMode and ReportMode, and raises change
 * notifications for them. When the data context becomes a Base, status mode turns on if the audit
 * schema version is unsupported, and the Base is watched for a new CardEx. Each new CardEx is then
 * watched for an Exception, which can also turn status mode on.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Ralsalio.Card;
using Ralsalio.Settings;

namespace Ralsalio.Controls
{
    public partial class RalsalioCode : INotifyPropertyChanged
    {
        private bool mStatusMode;
        private bool mReportMode;

        public bool StatusMode
        {
            get { return mStatusMode; }
            set
            {
                // The equality check stops the two setters from looping. For example, with
                // ReportMode true, setting StatusMode true clears ReportMode. That setter receives
                // false, so it skips its own clearing step, and each changed flag is announced
                // once.
                if (mStatusMode != value)
                {
                    mStatusMode = value;
                    if (mStatusMode && ReportMode) { ReportMode = false; }
                    OnPropertyChanged("StatusMode");
                }
            }
        }

        public bool ReportMode
        {
            get { return mReportMode; }
            set
            {
                if (mReportMode != value)
                {
                    mReportMode = value;
                    if (mReportMode && StatusMode) { StatusMode = false; }
                    OnPropertyChanged("ReportMode");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged (string Name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
            }
        }
        #endregion

        public RalsalioCode()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context that is not a Base is ignored, and both modes stay as they were.
            if (DataContext is Base)
            {
                Base data = DataContext as Base;
                if (!data.Audit.IsSchemaVersionSupported)
                {
                    StatusMode = true;
                }
                data.PropertyChanged += Base_PropertyChanged;
            }
        }

        private void Base_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CardEx")
            {
                // Dispatcher.Invoke runs the subscription on the control's own thread and waits
                // for it to finish, so DataContext is read on the thread that owns it.
                Dispatcher.Invoke((Action)(() =>
                {
                    Base data = DataContext as Base;
                    if (data.CardEx != null)
                    {
                        data.CardEx.PropertyChanged += CardEx_PropertyChanged;
                    }
                }));
            }
        }

        private void CardEx_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Exception")
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    Base data = DataContext as Base;
                    // A null exception or an InvalidCode state leaves the modes unchanged. Any
                    // other exception switches to status mode.
                    if (data.CardEx.Exception != null && data.CardEx.ExceptionState != ExceptionState.InvalidCode)
                    {
                        StatusMode = true;
                    }
                }));
            }
        }

        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            NetUtil.NavigateUrl(UserSettings.UrlFeedback);
        }

        private void ReportCardClosed_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing clears only ReportMode. StatusMode keeps its current value.
            ReportMode = false;
        }

        private void ReportCard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ReportMode = true;
        }
    }
}
