using System;
using System.ComponentModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace Ralsalio.Bootstrapper
{
    /// <summary>
    /// Finished equals Success | Fail, so it matches either end state.
    /// </summary>
    [Flags]
    public enum ActionState
    {
        StandBy = 0,
        InProgress = 1,
        Success = 2,
        Fail = 4,
        Finished = 6
    } ;

    /// <summary>
    /// Listed in the order an install run moves through.
    /// </summary>
    public enum ActionType
    {
        None,
        UserStart,
        Initialise,
        Download,
        Install,
        Uninstall,
        Finalise
    } ;

    /// <summary>
    /// One row of the setup window: a step of the run for a package (or for the whole run), its
    /// state and progress. "[tense]" in the message is shown as the verb form for the row's type
    /// and state, e.g. "Install", "Installing", "Installed", and a noun ("Installation") once it
    /// failed, so "[tense] exited with error" reads "Initialisation exited with error".
    /// </summary>
    public class Action : INotifyPropertyChanged
    {
        private const string Tense = "[tense]";

        public Action(ActionType Type, string Message, Package Package)
        {
            ActionType = Type;
            this.Message = Message;
            this.Package = Package;
        }

        public ActionType ActionType { get; private set; }
        public Package Package { get; private set; }

        /// <summary>
        /// The row's subject in error messages: the package's name, or the step for rows without
        /// a package.
        /// </summary>
        public string Description { get { return Package == null ? ActionType.ToString() : Package.DisplayName; } }

        private ActionState mActionState = ActionState.StandBy;
        public ActionState ActionState
        {
            get
            {
                return mActionState;
            }
            set
            {
                if (mActionState != value)
                {
                    mActionState = value;
                    RaisePropertyChanged("ActionState");
                    RaisePropertyChanged("Message");
                }
            }
        }

        private string mMessage;
        public string Message
        {
            get
            {
                return mMessage == null ? null : mMessage.Replace(Tense, TenseOf(ActionType, ActionState));
            }
            set
            {
                if (mMessage != value)
                {
                    mMessage = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Downloaded bytes of the row's package.
        /// </summary>
        private int mValue;
        public int Value
        {
            get
            {
                return mValue;
            }
            set
            {
                if (mValue != value)
                {
                    mValue = value;
                    RaisePropertyChanged("Value");
                }
            }
        }

        private int mPercent;
        public int Percent
        {
            get
            {
                return mPercent;
            }
            set
            {
                if (mPercent != value)
                {
                    mPercent = value;
                    RaisePropertyChanged("Percent");
                }
            }
        }

        /// <summary>
        /// Stand-by rows show what will be done, running rows what is being done, finished rows
        /// what was done; a failed row names the step.
        /// </summary>
        private static string TenseOf(ActionType Type, ActionState State)
        {
            string[] Forms;
            switch (Type)
            {
                case ActionType.Initialise: Forms = new[] { "Initialise", "Initialising", "Initialised", "Initialisation" }; break;
                case ActionType.Download: Forms = new[] { "Download", "Downloading", "Downloaded", "Download" }; break;
                case ActionType.Install: Forms = new[] { "Install", "Installing", "Installed", "Installation" }; break;
                case ActionType.Uninstall: Forms = new[] { "Uninstall", "Uninstalling", "Uninstalled", "Uninstallation" }; break;
                case ActionType.Finalise: Forms = new[] { "Finalise", "Finalising", "Finalised", "Finalisation" }; break;
                default: return Type.ToString();
            }
            switch (State)
            {
                case ActionState.InProgress: return Forms[1];
                case ActionState.Success: return Forms[2];
                case ActionState.Fail: return Forms[3];
                default: return Forms[0];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(String Name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
            }
        }
    }
}
