/*
 * Turns the events of a WiX Burn engine into bindable state for an installer window: flags such as
 * Install, Error, Cancelled and Finished, progress counters, and an ordered Actions list of steps.
 * The detect handlers build that list. They add Initialise first, then downloads, installs or an
 * uninstall, and finalise steps for related bundles; the state of the PlusMsiPackageId package
 * decides install versus uninstall. DetectComplete adds a start prompt, or without full display
 * plans at once, and PlanComplete applies. The cache, execute and apply handlers then move each
 * Action through its states and drive OverallValue and OverallMaximum. Shared flags are read
 * across handlers, so Cancelled set through its public setter is honoured at the next cache,
 * execute or progress callback, and Shutdown restarts the machine or launches the installed
 * program.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace Ralsalio.Bootstrapper
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand. Each setter compares the new value first, so
    /// PropertyChanged fires only on a real change. Setters also raise the names of the computed
    /// properties that read their field, because those computed properties have no setter of their
    /// own.
    /// </summary>
    public class ApplicationModel : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Compared as text with a detected related bundle's version in DetectRelatedBundle. An
        /// untagged bundle with the Detect relation at exactly this version is recorded in
        /// UnrelatedBundles and later planned for removal.
        /// </summary>
        private const string OriginalVersion = "0.1.0.0";

        /// <summary>
        /// Log line templates with one placeholder each; the handlers fill it with ErrorMessage
        /// before passing the line to Engine.Log.
        /// </summary>
        private const string AbortMessage = "Abort: {0}";
        private const string BootstrapperErrorMessage = "Error: {0}";
        private const string ExceptionMessage = "Exception: {0}";
        private const string CancelMessage = "Cancelled: {0}";

        /// <summary>
        /// Package ids from the bundle manifest that get special handling. The DotNetPackageId
        /// package gets a please-wait note while it executes, and the state of the PlusMsiPackageId
        /// package decides whether the run installs or uninstalls.
        /// </summary>
        private const string DotNetPackageId = "Netfx40Redist";
        private const string PlusMsiPackageId = "PlusMsi";

        /// <summary>
        /// Captions assigned to Mode. The cache and execute handlers compare Mode with these
        /// strings to spot a phase change, so each phase resets OverallValue and OverallMaximum
        /// only once.
        /// </summary>
        private const string OverallProgress = "Overall Progress";
        private const string DownloadProgress = "Download Progress";
        private const string InstallationProgress = "Installation Progress";
        private const string UninstallationProgress = "Overall Progress";
        private const string FinalisationProgress = "Finalisation Progress";

        /// <summary>
        /// Texts for Action messages, ErrorMessage and Message. Templates with {0} take a display
        /// or bundle name, and those with {1} also take the numeric status; the bracketed texts are
        /// handed to Action as they are.
        /// </summary>
        private const string NewerInstallMessage = "A later version of {0} has already been installed";
        private const string CurrentInstallMessage = "A different iteration of {0} has already been installed. " + "Please uninstall {0} and run setup again";
        private const string InitialisingMessage = "[tense]";
        private const string InitialiseErrorMessage = "[tense] exited with error: {0}";
        private const string DownloadingMessage = "[tense] {0}";
        private const string DownloadErrorMessage = "{0} download failed with error: {1}";
        private const string InstallingMessage = "[tense] {0}";
        private const string InstallErrorMessage = "{0} install exited with error: {1}";
        private const string UninstallingMessage = "[tense] {0}";
        private const string UninstallErrorMessage = "{0} uninstall exited with error: {1}";
        private const string PleaseWaitMessage = "{0} may take several minutes to install. Please wait.";
        private const string FinalisingMessage = "[tense]";
        private const string FinaliseErrorMessage = "Finalisation exited with error: {0}";
        private const string ElevationRequiredMessage = "Elevated permissions required to continue installation";
        private const string CancelledByUserMessage = "Installation cancelled by user.";
        private const string DoRestartMessage = "The installation is complete, you need to restart your computer to finalise the installation. " + "Please save all work, then click on the check box below to restart your computer.";

        #endregion

        #region Public Properties

        /// <summary>
        /// Set once in the constructor; every handler and public method reaches the engine through
        /// it.
        /// </summary>
        public BootstrapperApplication Bootstrapper { get; private set; }
        public XDocument BootstrapperDocument { get; private set; }
        public Engine Engine { get { return Bootstrapper == null ? null : Bootstrapper.Engine; } }
        /// <summary>
        /// Falls back to Product.Plus when there is no engine or the WixBundleName variable is
        /// empty. It is read from the engine on every access and has no backing field.
        /// </summary>
        public String BundleName { get { return Bootstrapper == null || Bootstrapper.Engine == null || String.IsNullOrEmpty(Bootstrapper.Engine.StringVariables["WixBundleName"]) ? Product.Plus : Bootstrapper.Engine.StringVariables["WixBundleName"]; } }
        public String BundleVersion { get { return Bootstrapper == null || Bootstrapper.Engine == null || String.IsNullOrEmpty(Bootstrapper.Engine.StringVariables["WixBundleVersion"]) ? "0.0.0.0" : Bootstrapper.Engine.StringVariables["WixBundleVersion"]; } }

        private String mBundleId;
        /// <summary>
        /// Filled from the manifest by GetBundleId during construction; it stays null when no
        /// document or no WixBundleProperties element was given.
        /// </summary>
        public String BundleId
        {
            get
            {
                return mBundleId;
            }
            set
            {
                if (mBundleId != value)
                {
                    mBundleId = value;
                    RaisePropertyChanged("BundleId");
                }
            }
        }

        private Boolean mIsThinking;
        /// <summary>
        /// Cleared in ApplyComplete once apply has ended. The setter also refreshes
        /// IsThinkingAndInstall and NotThinkingOrUninstall, which combine this flag with Install.
        /// </summary>
        public Boolean IsThinking
        {
            get
            {
                return mIsThinking;
            }
            set
            {
                if (mIsThinking != value)
                {
                    mIsThinking = value;
                    RaisePropertyChanged("IsThinking");
                    RaisePropertyChanged("IsThinkingAndInstall");
                    RaisePropertyChanged("NotThinkingOrUninstall");
                }
            }
        }

        private Boolean mStarted;
        /// <summary>
        /// Set in ApplyBegin, right after the UserStart prompt is taken out of Actions.
        /// </summary>
        public Boolean Started
        {
            get
            {
                return mStarted;
            }
            set
            {
                if (mStarted != value)
                {
                    mStarted = value;
                    RaisePropertyChanged("Started");
                }
            }
        }

        private Boolean mFinished;
        /// <summary>
        /// Set by the downgrade branch of DetectRelatedBundle and as the last step of
        /// ApplyComplete. Its setter refreshes the three computed flags that read it, including
        /// ReadyToLaunch.
        /// </summary>
        public Boolean Finished
        {
            get
            {
                return mFinished;
            }
            set
            {
                if (mFinished != value)
                {
                    mFinished = value;
                    RaisePropertyChanged("Finished");
                    RaisePropertyChanged("InstallAndNotFinished");
                    RaisePropertyChanged("UninstallAndNotFinished");
                    RaisePropertyChanged("ReadyToLaunch");
                }            
            }
        }

        private Boolean mNotExecuted = true;
        /// <summary>
        /// Starts true and is cleared at the first ExecutePackageBegin; nothing in this class sets
        /// it back.
        /// </summary>
        public Boolean NotExecuted
        {
            get
            {
                return mNotExecuted;
            }
            set
            {
                if (mNotExecuted != value)
                {
                    mNotExecuted = value;
                    RaisePropertyChanged("NotExecuted");
                }
            }
        }

        private Boolean mInstall; 
        /// <summary>
        /// Decided in DetectPackageComplete by the PlusMsiPackageId package: absent means install
        /// and present means uninstall. It defaults to false, so a run where that package is never
        /// reported uses uninstall wording and the uninstall progress mode. The setter raises every
        /// computed property that reads Install.
        /// </summary>
        public Boolean Install
        {
            get
            {
                return mInstall;
            }
            set
            {
                if (mInstall != value)
                {
                    mInstall = value;
                    RaisePropertyChanged("Install");
                    RaisePropertyChanged("IsThinkingAndInstall");
                    RaisePropertyChanged("NotThinkingOrUninstall");
                    RaisePropertyChanged("InstallAndNotFinished");
                    RaisePropertyChanged("UninstallAndNotFinished");
                    RaisePropertyChanged("ReadyToLaunch");
                }                
            }
        }

        private Boolean mUpgrade;
        /// <summary>
        /// Set when a related bundle reports a major upgrade and a Finalise action is queued for
        /// it.
        /// </summary>
        public Boolean Upgrade
        {
            get
            {
                return mUpgrade;
            }
            set
            {
                if (mUpgrade != value)
                {
                    mUpgrade = value;
                    RaisePropertyChanged("Upgrade");
                }
            }
        }

        private Boolean mCancelled;
        /// <summary>
        /// Read by CachePackageBegin, ExecutePackageBegin, ExecutePackageComplete, ApplyComplete
        /// and Progress; once it is true, the next of these callbacks answers the engine with
        /// Result.Cancel. This class also sets it when a package or the whole apply ends with
        /// status -2147023294.
        /// </summary>
        public Boolean Cancelled
        {
            get
            {
                return mCancelled;
            }
            set
            {
                if (mCancelled != value)
                {
                    mCancelled = value;
                    RaisePropertyChanged("Cancelled");
                }
            }
        }

        private Boolean mLaunch;
        /// <summary>
        /// Read only in Shutdown, and only when no restart is being requested.
        /// </summary>
        public Boolean Launch
        {
            get
            {
                return mLaunch;
            }
            set
            {
                if (mLaunch != value)
                {
                    mLaunch = value;
                    RaisePropertyChanged("Launch");
                }
            }
        }

        /// <summary>
        /// Computed flags with no backing field. They reach the UI only because the setters of
        /// IsThinking, Install and Finished raise their names. ReadyToLaunch also reads Error and
        /// Cancelled, and ApplyComplete settles both before it sets Finished, so the last refresh
        /// sees their final values.
        /// </summary>
        public Boolean IsThinkingAndInstall { get { return IsThinking && Install; } }
        public Boolean NotThinkingOrUninstall { get { return !IsThinking || !Install; } }
        public Boolean InstallAndNotFinished { get { return Install && !Finished; } }
        public Boolean UninstallAndNotFinished { get { return !Install && !Finished; } }
        public Boolean ReadyToLaunch { get { return Install && Finished && !Error && !Cancelled; } }

        /// <summary>
        /// Starts at OverallProgress and is switched by the cache and execute handlers as
        /// downloads, installs, uninstalls and finalisation begin.
        /// </summary>
        private String mMode = OverallProgress;
        public String Mode
        {
            get
            {
                return mMode;
            }
            set
            {
                if (mMode != value)
                {
                    mMode = value;
                    RaisePropertyChanged("Mode");
                }
            }
        }

        private Boolean mRestartRequired;
        /// <summary>
        /// RestartRequired is set from the apply result, and DoRestart is left for the user.
        /// Shutdown asks for Result.Restart only when both are true.
        /// </summary>
        public Boolean RestartRequired
        {
            get
            {
                return mRestartRequired;
            }
            set
            {
                if (mRestartRequired != value)
                {
                    mRestartRequired = value;
                    RaisePropertyChanged("RestartRequired");
                }
            }
        }

        private Boolean mDoRestart;
        public Boolean DoRestart
        {
            get
            {
                return mDoRestart;
            }
            set
            {
                if (mDoRestart != value)
                {
                    mDoRestart = value;
                    RaisePropertyChanged("DoRestart");
                }
            }
        }

        private Boolean mError;
        /// <summary>
        /// Nothing in this class clears it once set. DetectComplete checks it to stop the normal
        /// flow, and ReadyToLaunch checks it to block launching.
        /// </summary>
        public Boolean Error
        {
            get
            {
                return mError;
            }
            set
            {
                if (mError != value)
                {
                    mError = value;
                    RaisePropertyChanged("Error");
                    RaisePropertyChanged("DisplayError");
                }        
            }
        }

        /// <summary>
        /// Holds the last engine error, caught exception text or detection message; the log
        /// templates reuse it.
        /// </summary>
        private String mErrorMessage;
        public String ErrorMessage
        {
            get
            {
                return mErrorMessage;
            }
            set
            {
                if (mErrorMessage != value)
                {
                    mErrorMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                    RaisePropertyChanged("DisplayError");
                }
            }
        }

        /// <summary>
        /// True only when an error was flagged and a message is available, so the UI never shows an
        /// empty error.
        /// </summary>
        public Boolean DisplayError { get { return Error && ErrorMessage != null; } }

        private String mMessage;
        public String Message
        {
            get
            {
                return mMessage;
            }
            set
            {
                if (mMessage != value)
                {
                    mMessage = value;
                    RaisePropertyChanged("Message");
                    RaisePropertyChanged("DisplayMessage");
                }
            }
        }

        /// <summary>
        /// True once Message is set, which in this class only happens when a restart is required.
        /// </summary>
        public Boolean DisplayMessage { get { return Message != null; } }

        private int mOverallValue;
        /// <summary>
        /// Holds bytes while downloading, summed percents while installing or uninstalling, and one
        /// percent while finalising, always measured against OverallMaximum.
        /// </summary>
        public int OverallValue
        {
            get
            {
                return mOverallValue;
            }
            set
            {
                if (mOverallValue != value)
                {
                    mOverallValue = value;
                    RaisePropertyChanged("OverallValue");
                    RaisePropertyChanged("OverallPercent");      
                }
            }
        }

        /// <summary>
        /// This class never sets it to zero. The download path assigns only a positive sum, and the
        /// execute paths fall back to 100 when no matching actions exist, so OverallPercent never
        /// divides by zero.
        /// </summary>
        private int mOverallMaximum = 100;
        public int OverallMaximum
        {
            get
            {
                return mOverallMaximum;
            }
            set
            {
                if (mOverallMaximum != value)
                {
                    mOverallMaximum = value;
                    RaisePropertyChanged("OverallMaximum");      
                    RaisePropertyChanged("OverallPercent");      
                }
            }
        }

        /// <summary>
        /// Example: OverallValue 150 with OverallMaximum 300 gives 0.5 * 100 = 50. The cast
        /// truncates, so 299 of 300 shows 99.
        /// </summary>
        public int OverallPercent { get { return (int) (((double) OverallValue / (double) OverallMaximum) * 100); } }

        /// <summary>
        /// Has no setter and is never raised here, so it is read once per binding evaluation.
        /// </summary>
        public Boolean NeedShield { get { return Security.DisplayShield; } }

        private Boolean mIsElevated = false;
        /// <summary>
        /// Set true from the engine's Elevate event and never reset here.
        /// </summary>
        public Boolean IsElevated
        {
            get
            {
                return mIsElevated;
            }
            set
            {
                if (mIsElevated != value)
                {
                    mIsElevated = value;
                    RaisePropertyChanged("IsElevated");
                }
            }
        }

        /// <summary>
        /// Product codes of the original-version bundles found in DetectRelatedBundle.
        /// PlanRelatedBundle plans every bundle in this list as absent.
        /// </summary>
        private List<String> UnrelatedBundles = new List<String>();

        /// <summary>
        /// Ordered list of the steps shown to the user. Initialise comes first, the UserStart
        /// prompt goes in front of it until apply begins, downloads are kept together, then
        /// installs or the uninstall follow, and one Finalise is moved to the end. Most lookups
        /// take the first action matching a type and package id, so each package should have at
        /// most one action per type.
        /// </summary>
        private ObservableCollection<Action> mActions = new ObservableCollection<Action>();
        public ObservableCollection<Action> Actions
        {
            get
            {
                return mActions;
            }
            set
            {
                if (mActions != value)
                {
                    mActions = value;
                    RaisePropertyChanged("Actions");
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Subscribes all engine handlers first, then stores the manifest and reads the bundle id
        /// from it. Bootstrapper must not be null because its events are used at once;
        /// BootstrapperDocument may be null. BundleName and BundleVersion are raised by name
        /// because they are computed from engine variables and have no setter.
        /// </summary>
        public ApplicationModel(BootstrapperApplication Bootstrapper, XDocument BootstrapperDocument)
        {
            this.Bootstrapper = Bootstrapper;

            Bootstrapper.DetectBegin += Bootstrapper_DetectBegin;
            Bootstrapper.DetectRelatedBundle += Bootstrapper_DetectRelatedBundle;
            Bootstrapper.DetectRelatedMsiPackage += Bootstrapper_DetectRelatedMsiPackage;
            Bootstrapper.DetectPackageComplete += Bootstrapper_DetectPackageComplete;
            Bootstrapper.DetectComplete += Bootstrapper_DetectComplete;
            Bootstrapper.ResolveSource += Bootstrapper_ResolveSource; 
            Bootstrapper.CachePackageBegin += Bootstrapper_CachePackageBegin;
            Bootstrapper.CacheAcquireProgress += Bootstrapper_CacheAcquireProgress;
            Bootstrapper.CachePackageComplete += Bootstrapper_CachePackageComplete;
            Bootstrapper.PlanBegin += Bootstrapper_PlanBegin;
            Bootstrapper.PlanRelatedBundle += Bootstrapper_PlanRelatedBundle;
            Bootstrapper.PlanComplete += Bootstrapper_PlanComplete;
            Bootstrapper.ApplyBegin += Bootstrapper_ApplyBegin;
            Bootstrapper.Elevate += Bootstrapper_Elevate;
            Bootstrapper.RegisterBegin += Bootstrapper_RegisterBegin;
            Bootstrapper.RegisterComplete += Bootstrapper_RegisterComplete;
            Bootstrapper.ExecuteMsiMessage += Bootstrapper_ExecuteMsiMessage;
            Bootstrapper.ExecutePackageBegin += Bootstrapper_ExecutePackageBegin;
            Bootstrapper.ExecuteProgress += Bootstrapper_ExecuteProgress;
            Bootstrapper.ExecutePackageComplete += Bootstrapper_ExecutePackageComplete;
            Bootstrapper.ExecuteComplete += Bootstrapper_ExecuteComplete;
            Bootstrapper.ApplyComplete += Bootstrapper_ApplyComplete;
            Bootstrapper.Progress += Bootstrapper_Progress;
            Bootstrapper.Shutdown += Bootstrapper_Shutdown;
            Bootstrapper.Error += Bootstrapper_Error;

            this.BootstrapperDocument = BootstrapperDocument;
            GetBundleId();

            RaisePropertyChanged("BundleName");
            RaisePropertyChanged("BundleVersion"); 
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes the first WixBundleProperties element of the manifest and keeps only its Id. The
        /// other attributes are read into the anonymous object but not used. A missing attribute
        /// yields null rather than throwing.
        /// </summary>
        private void GetBundleId()
        {
            if (BootstrapperDocument == null)
            {
                return;
            }
            // Namespace of the bootstrapper application data document; without it Descendants
            // would find no elements.
            XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
            var Bundle = BootstrapperDocument.Descendants(ns + "WixBundleProperties").Select(Node => new
            {
                DisplayName = Node.Attribute("DisplayName") == null ? null : Node.Attribute("DisplayName").Value,
                LogPathVariable = Node.Attribute("LogPathVariable") == null ? null : Node.Attribute("LogPathVariable").Value,
                Compressed = Node.Attribute("Compressed") == null ? null : Node.Attribute("Compressed").Value,
                Id = Node.Attribute("Id") == null ? null : Node.Attribute("Id").Value,
                UpgradeCode = Node.Attribute("UpgradeCode") == null ? null : Node.Attribute("UpgradeCode").Value,
                PerMachine = Node.Attribute("PerMachine") == null ? null : Node.Attribute("PerMachine").Value,
            }).FirstOrDefault();

            // No matching element leaves BundleId unchanged, which is null after construction.
            if (Bundle != null) 
            {
                BundleId = Bundle.Id;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts detection. The results come back through the DetectBegin, DetectRelatedBundle,
        /// DetectPackageComplete and DetectComplete handlers.
        /// </summary>
        public void Detect()
        {
            Bootstrapper.Engine.Detect();
        }

        /// <summary>
        /// For full display runs this is called from outside; in other display modes DetectComplete
        /// calls it with the command-line action.
        /// </summary>
        public void Plan(LaunchAction Action)
        {
            Bootstrapper.Engine.Plan(Action);
        }

        /// <summary>
        /// A null window passes IntPtr.Zero as the parent handle, which is how PlanComplete applies
        /// without a window in non-full display runs.
        /// </summary>
        public void Apply(Window Window)
        {
            Bootstrapper.Engine.Apply(Window == null ? IntPtr.Zero : new WindowInteropHelper(Window).Handle);
        }

        #endregion

        #region Events

        /// <summary>
        /// Any engine error except elevation sets Error and ErrorMessage, answers Abort and logs
        /// the text.
        /// </summary>
        private void Bootstrapper_Error(object sender, ErrorEventArgs e)
        {
            // Elevation errors keep the engine's default answer. ApplyComplete later reports
            // status -2147023294 on the Initialise action as elevation required.
            if (e.ErrorType == ErrorType.Elevate)
            {
                return;
            }
            Error = true;
            ErrorMessage = e.ErrorMessage;

            e.Result = Result.Abort;

            Bootstrapper.Engine.Log(LogLevel.Error, String.Format(BootstrapperErrorMessage, ErrorMessage));
        }

        /// <summary>
        /// Adds the Initialise action as the first entry of Actions when detection starts. The edit
        /// runs through CustomApplication.BootstrapperDispatcher, as do the other handlers that
        /// wrap their work in a System.Action.
        /// </summary>
        private void Bootstrapper_DetectBegin(object sender, DetectBeginEventArgs e)
        {
            System.Action Initialise = () =>
            {
                try
                {
                    Actions.Add(new Action(ActionType.Initialise, InitialisingMessage, null));
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    Error = true;

                    e.Result = Result.Abort;

                    Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(Initialise);
        }

        private void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Sorts each related bundle into one of four cases; a bundle matching none of them
            // adds nothing to Actions.
            System.Action Detect = () =>
            {
                try 
                { 
                    // The same version with an Upgrade relation and no planned operation is
                    // reported as an error, but e.Result is left alone. Detection therefore
                    // continues, and DetectComplete later sees Error and stops the flow.
                    if (e.Version.ToString() == BundleVersion && e.RelationType == RelationType.Upgrade && e.Operation == RelatedOperation.None)
                    {
                        Error = true;
                        ErrorMessage = String.Format(CurrentInstallMessage, BundleName);

                        Bootstrapper.Engine.Log(LogLevel.Error, String.Format(AbortMessage, ErrorMessage));
                    }
                    else if (e.RelationType == RelationType.Upgrade && e.Operation == RelatedOperation.Downgrade)
                    {
                        // The engine plans a downgrade, so a newer bundle is installed. Detection
                        // is aborted and the run is marked finished, which hides the install-only
                        // and uninstall-only views.
                        Error = true;
                        Finished = true;

                        ErrorMessage = String.Format(NewerInstallMessage, Product.Plus);

                        e.Result = Result.Abort;

                        Bootstrapper.Engine.Log(LogLevel.Error, String.Format(AbortMessage, ErrorMessage));
                    }
                    else if (e.RelationType == RelationType.Upgrade && e.Operation == RelatedOperation.MajorUpgrade )
                    {
                        // The engine will remove an older bundle as a major upgrade. A Finalise
                        // action keyed by the bundle's product code is queued;
                        // ExecutePackageBegin, ExecuteProgress and ExecutePackageComplete find it
                        // by e.PackageId, so progress reaches it only when the engine reports that
                        // same code.
                        ActionType ActionType = ActionType.Finalise;
                        Package Package = new Package() 
                        { 
                            PackageId = e.ProductCode,                             
                            DisplayName = "Prior installation",
                            Compressed = false,
                            State = PackageState.Present 
                        };
                        Actions.Add(new Action(ActionType, FinalisingMessage, Package));

                        Upgrade = true;
                    }
                    else if (String.IsNullOrEmpty(e.BundleTag) && e.RelationType == RelationType.Detect && e.Version.ToString() == OriginalVersion)
                    {
                        // An untagged bundle at OriginalVersion is recorded so that
                        // PlanRelatedBundle plans it as absent, and it gets its own Finalise
                        // action.
                        UnrelatedBundles.Add(e.ProductCode);

                        ActionType ActionType = ActionType.Finalise;
                        Package Package = new Package()
                        { 
                            PackageId = e.ProductCode, 
                            DisplayName = "Original installation",
                            Compressed = false,
                            State = PackageState.Present 
                        };

                        Actions.Add(new Action(ActionType, FinalisingMessage, Package));
                    }

                    // Only the downgrade branch sets Abort above, so this clears every action,
                    // including Initialise, and leaves the UI with just the error.
                    if (e.Result == Result.Abort)
                    {
                        Actions.Clear();
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    Error = true;

                    e.Result = Result.Abort;

                    Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(Detect);
        }

        private void Bootstrapper_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
        }

        /// <summary>
        /// Runs once per package in the bundle and adds the download and install steps for packages
        /// that are not yet present.
        /// </summary>
        private void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            System.Action Detect = () =>
            {
                try 
                { 
                    // The package is built from BootstrapperDocument for e.PackageId and then
                    // given the state the engine detected.
                    Package Package = Package.Bloom(BootstrapperDocument, e.PackageId);
                    Package.State = e.State;

                    // Search for a preceding download action.
                    Action Download = Actions.Where(Action => Action.ActionType == ActionType.Download).LastOrDefault();

                    // Example: with [Initialise, Download A, Install A], an absent uncompressed
                    // package B that has a download URL gets Download B inserted at index 2, after
                    // Download A, and Install B appended, giving [Initialise, Download A, Download
                    // B, Install A, Install B]. The last Download is looked up before B's is
                    // added, so downloads stay grouped ahead of installs.
                    if (Package.State == PackageState.Absent)
                    {
                        // Add an Download Action for the Package, if it is not Compressed. Preceded by any Download action.
                        if ( !Package.Compressed && !String.IsNullOrEmpty(Package.PayloadDownloadUrl) )
                        {
                            Action Download_Action = new Action(ActionType.Download, String.Format(DownloadingMessage, Package.DisplayName), Package);
                            if (Download == null)
                            {
                                Actions.Add(Download_Action);
                            }
                            else
                            {
                                int DownloadIndex = Actions.IndexOf(Download) + 1;
                                Actions.Insert(DownloadIndex, Download_Action);
                            }
                        }
                        // Add an Install Action for the Package, preceded by any Download action.
                        Actions.Add(new Action(ActionType.Install, String.Format(InstallingMessage, Package.DisplayName), Package));

                    }                    

                    // Only this package sets Install, and only this package gets an Uninstall
                    // action when present. A present package of any other id adds nothing.
                    if (Package.PackageId == PlusMsiPackageId)
                    {
                        if (Package.State == PackageState.Absent)
                        {
                            Install = true;
                        }
                        else if (Package.State == PackageState.Present)
                        {
                            Install = false;
                            Actions.Add(new Action(ActionType.Uninstall, String.Format(UninstallingMessage, Package.DisplayName), Package));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors here set Error without touching e.Result, so detection goes on;
                    // DetectComplete then skips the prompt and any automatic planning.
                    Error = true;
                    ErrorMessage = ex.Message;
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(Detect);
        }

        /// <summary>
        /// Finishes the action list and, when no full UI is shown, continues straight into
        /// planning.
        /// </summary>
        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // When detection already raised an error, no start prompt is added and automatic
            // planning is skipped; without the full UI the dispatcher is shut down instead.
            if (Error)
            {
                // Without full display no user can close the window, so the dispatcher is shut
                // down to end the run.
                if (Bootstrapper.Command.Display != Display.Full)
                    CustomApplication.BootstrapperDispatcher.InvokeShutdown();
                return;
            }

            System.Action Detect = () =>
            {
                try 
                { 
                    // Only the first Finalise action that has a package is moved. Moving it puts
                    // it after every download and install step added during package detection.
                    Action Finalise = Actions.Where(Action => Action.Package != null && Action.ActionType == ActionType.Finalise).FirstOrDefault();
                    if (Finalise != null)
                    {
                        // move the Finalise Action(s) to the end of the list
                        Actions.Remove(Finalise);
                        Actions.Add(Finalise);
                    }

                    // The prompt goes in front of Initialise and is already InProgress. Its button
                    // word follows Install as decided by the PlusMsiPackageId package; ApplyBegin
                    // removes the prompt.
                    Actions.Insert(0, new Action(ActionType.UserStart, String.Format("Click the {0} button (below) to start", Install ? "Install" : "Uninstall") , null) { ActionState = ActionState.InProgress });
                }
                catch (Exception ex)
                {
                    Error = true;
                    ErrorMessage = ex.Message;
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(Detect);

            System.Action PlanAction = () =>
            {
                try 
                { 
                    // With full display nothing is planned here, and Plan must be called through
                    // the public method. Otherwise a non-negative detect status plans the
                    // command-line action, and a negative one shuts down.
                    if (Bootstrapper.Command.Display != Display.Full)
                    {
                        if (e.Status >= 0)
                        {
                            Plan(Bootstrapper.Command.Action);
                        }
                        else
                        {
                            CustomApplication.BootstrapperDispatcher.InvokeShutdown();
                        }
                    }             
                }
                catch (Exception ex)
                {
                    Error = true;
                    ErrorMessage = ex.Message;
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(PlanAction);
        }

        private void Bootstrapper_PlanBegin(object sender, PlanBeginEventArgs e)
        {
        }

        /// <summary>
        /// Runs in the engine callback, not through the dispatcher. Bundles recorded in
        /// DetectRelatedBundle are requested absent, so the engine removes them during apply.
        /// </summary>
        private void Bootstrapper_PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            if (UnrelatedBundles.Contains(e.BundleId))
            {
                e.State = RequestState.Absent;
            }
        }

        /// <summary>
        /// In non-full display runs a successful plan goes straight to Apply with no parent window,
        /// and a failed plan shuts the dispatcher down; with full display Apply is left to the
        /// caller.
        /// </summary>
        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            System.Action Plan = () =>
            {
                try 
                { 
                    if (Bootstrapper.Command.Display != Display.Full)
                    {
                        if (e.Status >= 0)
                        {
                            Apply(null);
                        }
                        else
                        {
                            CustomApplication.BootstrapperDispatcher.InvokeShutdown();
                        }
                    }             
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    Error = true;
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(Plan);
        }

        /// <summary>
        /// Removes the UserStart prompt, marks the run as started and sets Initialise to
        /// InProgress. The cache and execute handlers later mark it Success, or Fail on cancel.
        /// </summary>
        private void Bootstrapper_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            System.Action Apply = () =>
            {
                try
                { 
                    // Remove the UserStart action.
                    Action UserStart = Actions.Where(Action => Action.ActionType == ActionType.UserStart).FirstOrDefault();
                    if (UserStart != null)
                    {
                        Actions.Remove(UserStart);
                    }

                    Started = true;
                    
                    // Find the Initialise action
                    Action Initialise = Actions.Where(Action => Action.ActionType == ActionType.Initialise).FirstOrDefault();
                    if (Initialise != null)
                    {
                        Initialise.ActionState = ActionState.InProgress;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    Error = true;

                    e.Result = Result.Abort;

                    Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(Apply);
        }

        /// <summary>
        /// Runs in the engine callback and only flags IsElevated; the engine's default answer is
        /// kept unless setting the flag throws.
        /// </summary>
        private void Bootstrapper_Elevate(object sender, ElevateEventArgs e)
        {
            try
            {
                // Set the UI property to elevated
                IsElevated = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;

                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }
        }

        private void Bootstrapper_RegisterBegin(object sender, RegisterBeginEventArgs e)
        {            
        }

        private void Bootstrapper_RegisterComplete(object sender, RegisterCompleteEventArgs e)
        {                        
        }

        /// <summary>
        /// Answers Result.Download only for packages that have a Download action, meaning absent,
        /// uncompressed packages with a download URL. For any other package the engine's default
        /// answer is kept.
        /// </summary>
        private void Bootstrapper_ResolveSource(object sender, ResolveSourceEventArgs e)
        {            
            try 
            { 
                // Search for a download action for the Package.
                Action Download = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageOrContainerId && Action.ActionType == ActionType.Download).FirstOrDefault();
                if (Download != null)
                { 
                    e.Result = Result.Download;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;

                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }
        }

        /// <summary>
        /// The first cache callback closes Initialise: Success normally, or Fail with Result.Cancel
        /// when the user has cancelled. Later calls set Initialise to Success again, which changes
        /// nothing.
        /// </summary>
        private void Bootstrapper_CachePackageBegin(object sender, CachePackageBeginEventArgs e)
        {
            try 
            { 
                Action Initialise = Actions.Where(Action => Action.ActionType == ActionType.Initialise).FirstOrDefault();
                if (Initialise != null)
                {
                    if (Cancelled)
                    {
                        Initialise.Message = CancelledByUserMessage;
                        Initialise.ActionState = ActionState.Fail;

                        e.Result = Result.Cancel;

                        Bootstrapper.Engine.Log(LogLevel.Error, String.Format(CancelMessage, ErrorMessage));
                        return;
                    }
                    else 
                    {
                        Initialise.ActionState = ActionState.Success;
                    }
                }

                // Sum the download sizes of all packages to be downloaded and use it as the overall maximum
                int OverallValue = Actions.Where(Action => Action.Package != null && Action.ActionType == ActionType.Download).Select(Action => int.Parse(Action.Package.PayloadDownloadSize)).Sum();

                // Example: download sizes "2048" and "1024" give OverallMaximum 3072 with
                // OverallValue reset to 0. The Mode check makes this happen once per run. A size
                // that int.Parse rejects throws and ends in the catch, which aborts.
                if (OverallValue > 0 && Mode != DownloadProgress)
                {
                    Mode = DownloadProgress;
                    this.OverallValue = 0;
                    OverallMaximum = OverallValue;
                }

                // Search for a download action for the Package.
                Action Download = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Download).FirstOrDefault();
                if (Download != null)
                { 
                    Download.ActionState = ActionState.InProgress;
                }                    
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;
                
                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }
        }

        /// <summary>
        /// Runs for each chunk of a payload or container and keeps byte counts for the overall
        /// download bar.
        /// </summary>
        private void Bootstrapper_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            try 
            { 
                // Search for a download action for the Package.
                Action Download = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageOrContainerId && Action.ActionType == ActionType.Download).FirstOrDefault();
                if (Download != null)
                { 
                    Download.Value = (int) e.Progress;
                    // Value is in bytes and Percent is per package; for example, 512 of 2048 bytes
                    // gives Value 512 and Percent 25.
                    Download.Percent = (int) (((double) e.Progress / (double) e.Total) * 100);
                }

                // The overall value is the sum of bytes over all Download actions, matching the
                // summed sizes used as OverallMaximum in CachePackageBegin. A sum of zero leaves
                // the previous value in place.
                int OverallValue = Actions.Where(Action => Action.ActionType == ActionType.Download).Select(Action => Action.Value).Sum();

                if (OverallValue > 0)
                {
                    this.OverallValue = OverallValue;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;

                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }                
        }

        /// <summary>
        /// Sets the package's Download action to Success for a non-negative status, or Fail with
        /// the description and numeric status in its message.
        /// </summary>
        private void Bootstrapper_CachePackageComplete(object sender, CachePackageCompleteEventArgs e)
        {
            try 
            { 
                // Search for a download action for the Package.
                Action Download = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Download).FirstOrDefault();
                if (Download != null)
                { 
                    Download.ActionState = e.Status >= 0 ? ActionState.Success : ActionState.Fail;
                    if (Download.ActionState == ActionState.Fail)
                    {
                        Download.Message = String.Format(DownloadErrorMessage, Download.Description, e.Status);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;

                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }
        }

        private void Bootstrapper_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
        }

        /// <summary>
        /// Marks which step is running and switches the overall bar to the right phase before the
        /// package executes.
        /// </summary>
        private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            try 
            {
                if (NotExecuted)
                {
                    NotExecuted = false;
                }

                // Search for a Finalise action for the Package.
                Action Finalise = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Finalise).FirstOrDefault();
                // A Finalise action means the package is a related bundle. The bar becomes a
                // single 0–100 range driven by ExecuteProgress.
                if (Finalise != null)
                { 
                    Finalise.ActionState = ActionState.InProgress;
                    
                    if (Mode != FinalisationProgress)
                    {
                        Mode = FinalisationProgress;
                        OverallValue = 0;
                        OverallMaximum = 100;
                    }
                }
                else
                {
                    // Search for the Initialise action.
                    Action Initialise = Actions.Where(Action => Action.ActionType == ActionType.Initialise).FirstOrDefault();
                    // the first ExecutePackageBegin event is for initialisation
                    if (Initialise != null && e.ShouldExecute)
                    {
                        if (Cancelled)
                        {
                            Initialise.Message = CancelledByUserMessage;
                            Initialise.ActionState = ActionState.Fail;

                            e.Result = Result.Cancel;

                            Bootstrapper.Engine.Log(LogLevel.Error, String.Format(CancelMessage, ErrorMessage));
                            return;
                        }
                        else 
                        {
                            Initialise.ActionState = ActionState.Success;
                        }
                    }
                    // Example: three Install actions give OverallMaximum 300. ExecuteProgress then
                    // sums their percents into OverallValue, so 100 + 50 + 0 shows 50%. With no
                    // Install actions the maximum falls back to 100.
                    if (Install && Mode != InstallationProgress)
                    {
                        Mode = InstallationProgress;
                        OverallValue = 0;
                        int NumberInstallActions = Actions.Where(Action => Action.ActionType == ActionType.Install).Count() * 100;
                        if (NumberInstallActions > 0)
                        {
                            OverallMaximum = NumberInstallActions;
                        } 
                        else 
                        {
                            OverallMaximum = 100;
                        }
                    }
                    // Search for a specific Install action for the Package.
                    Action InstallAction = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Install).FirstOrDefault();
                    if (InstallAction != null && e.ShouldExecute)
                    {   
                        InstallAction.ActionState = ActionState.InProgress;
                        // The .NET package gets a please-wait note, which ExecutePackageComplete
                        // clears when the package ends.
                        if (InstallAction.Package.PackageId == DotNetPackageId)
                        {
                            InstallAction.Message = String.Format(PleaseWaitMessage, InstallAction.Package.DisplayName);
                        }
                    }
                    // Same as the install branch, scaled by the number of Uninstall actions;
                    // Install decides which of the two branches can run.
                    if (!Install && Mode != UninstallationProgress)
                    {
                        Mode = UninstallationProgress;
                        OverallValue = 0;
                        int NumberUninstallActions = Actions.Where(Action => Action.ActionType == ActionType.Uninstall).Count() * 100;
                        if (NumberUninstallActions > 0)
                        {
                            OverallMaximum = NumberUninstallActions;
                        } 
                        else 
                        {
                            OverallMaximum = 100;
                        }
                    }
                    // Search for a specific Uninstall action for the Package.
                    Action UninstallAction = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Uninstall).FirstOrDefault();
                    if (UninstallAction != null && e.ShouldExecute)
                    {
                        UninstallAction.ActionState = ActionState.InProgress;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;

                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }
        }

        /// <summary>
        /// Copies the package percent into its Install, Uninstall or Finalise action and recomputes
        /// OverallValue for the current phase.
        /// </summary>
        private void Bootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            try 
            {
                // Search for a specific Install action for the Package.
                Action InstallAction = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Install).FirstOrDefault();
                if (InstallAction != null)
                {
                    InstallAction.Percent = e.ProgressPercentage;
                    if (Install)
                    {
                        // Summing every Install percent matches OverallMaximum = count * 100 set
                        // in ExecutePackageBegin; for example, two installs at 100 and 40 give 140
                        // of 200.
                        int OverallValue = Actions.Where(Action => Action.ActionType == ActionType.Install).Select(Action => Action.Percent).Sum();
                        this.OverallValue = OverallValue;
                    }
                }
                
                // Search for a specific Uninstall action for the Package.
                Action UninstallAction = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Uninstall).FirstOrDefault();
                if (UninstallAction != null)
                {
                    UninstallAction.Percent = e.ProgressPercentage;
                    if (!Install)
                    {
                        int OverallValue = Actions.Where(Action => Action.ActionType == ActionType.Uninstall).Select(Action => Action.Percent).Sum();
                        this.OverallValue = OverallValue;
                    }
                }
                
                // Search for a Finalise action for the Package.
                Action Finalise = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Finalise).FirstOrDefault();
                // Finalise progress drives the bar alone, matching the 0–100 range set when
                // finalisation began.
                if (Finalise != null)
                { 
                    Finalise.Percent = e.ProgressPercentage;
                    this.OverallValue = Finalise.Percent;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;

                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }
        }

        /// <summary>
        /// Closes the Install, Uninstall or Finalise action of the package that finished, using the
        /// status sign for success or failure.
        /// </summary>
        private void Bootstrapper_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            try
            { 
                // Search for a specific Install action for the Package.
                Action Install = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Install).FirstOrDefault();
                // Only an install that ExecutePackageBegin marked InProgress is closed, so
                // packages skipped with ShouldExecute false are left untouched.
                if (Install != null && Install.ActionState == ActionState.InProgress)
                {                    
                    if (Install.Package.PackageId == DotNetPackageId)
                    {
                        // Remove the .NET please wait message
                        Install.Message = null;
                    }
                    // Status -2147023294 is treated as a user cancel, as is an earlier cancel
                    // request. The action shows the cancel message, and the engine is answered
                    // with Result.Cancel.
                    if (e.Status == -2147023294 || Cancelled)
                    {
                        Cancelled = true;
                        Install.Message = CancelledByUserMessage;

                        e.Result = Result.Cancel;

                        Bootstrapper.Engine.Log(LogLevel.Error, String.Format(CancelMessage, ErrorMessage));
                    }

                    Install.ActionState = e.Status >= 0 ? ActionState.Success : ActionState.Fail;
                    // A cancelled failure keeps the cancel message instead of the numeric error
                    // text.
                    if (!Cancelled && Install.ActionState == ActionState.Fail)
                    {
                        Install.Message = String.Format(InstallErrorMessage, Install.Description, e.Status.ToString());
                    }
                }

                // Search for a specific Uninstall action for the Package.
                Action UninstallAction = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Uninstall).FirstOrDefault();
                if (UninstallAction != null && UninstallAction.ActionState == ActionState.InProgress)
                {                    
                    UninstallAction.ActionState = e.Status >= 0 ? ActionState.Success : ActionState.Fail;
                    if (UninstallAction.ActionState == ActionState.Fail)
                    {
                        UninstallAction.Message = String.Format(UninstallErrorMessage, UninstallAction.Description, e.Status.ToString());
                    }
                }

                // Search for a Finalise action for the Package.
                Action Finalise = Actions.Where(Action => Action.Package != null && Action.Package.PackageId == e.PackageId && Action.ActionType == ActionType.Finalise).FirstOrDefault();
                // Unlike install and uninstall, the Finalise action is closed whatever state it
                // was in.
                if (Finalise != null)
                {                     
                    Finalise.ActionState = e.Status >= 0 ? ActionState.Success : ActionState.Fail;
                    if (Finalise.ActionState == ActionState.Fail)
                    {
                        Finalise.Message = String.Format(FinaliseErrorMessage, e.Status.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;

                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }
        }

        private void Bootstrapper_ExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
        }

        /// <summary>
        /// Closes any steps still InProgress, turns the apply status into Error, Cancelled and
        /// RestartRequired, then ends the run.
        /// </summary>
        private void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            System.Action Apply = () =>
            {
                try 
                { 
                    // Search for a Initialise action
                    Action Initialise = Actions.Where(Action => Action.ActionType == ActionType.Initialise).FirstOrDefault();
                    // Initialise is still InProgress only if no cache or execute callback closed
                    // it, for example when apply failed or was cancelled before any package
                    // started.
                    if (Initialise != null && Initialise.ActionState == ActionState.InProgress)
                    {
                        Initialise.ActionState = e.Status >= 0 ? ActionState.Success : ActionState.Fail;
                        if (Cancelled)
                        {
                            Initialise.Message = CancelledByUserMessage;
                            Initialise.ActionState = ActionState.Fail;

                            e.Result = Result.Cancel;
                        }
                        else if (Initialise.ActionState == ActionState.Fail)
                        {
                            Initialise.Message = String.Format(InitialiseErrorMessage, e.Status);
                        }

                        // The same status that ExecutePackageComplete treats as a cancel is shown
                        // here as elevation required, replacing any message set just above.
                        if (e.Status == -2147023294)
                        {
                            Cancelled = true;
                            Initialise.Message = ElevationRequiredMessage;

                            e.Result = Result.Cancel;
                        }
                    }

                    // Search for a Finalise action
                    Action Finalise = Actions.Where(Action => Action.ActionType == ActionType.Finalise).FirstOrDefault();
                    // Looks at the first Finalise action of any package and completes it at 100%
                    // if it never received its completion event.
                    if (Finalise != null && Finalise.ActionState == ActionState.InProgress)
                    {                    
                        Finalise.Percent = 100;
                        Finalise.ActionState = e.Status >= 0 ? ActionState.Success : ActionState.Fail;
                        if (Finalise.ActionState == ActionState.Fail)
                        {
                            Finalise.Message = String.Format(FinaliseErrorMessage, e.Status);
                        }
                    }

                    // A negative status that was not a cancel is reported to the engine as
                    // Result.Error and flagged as Error. A cancelled run is not flagged, so only
                    // the action messages show the cancel.
                    if (e.Result != Result.Cancel && e.Status < 0)
                    {
                        e.Result = Result.Error;

                        Bootstrapper.Engine.Log(LogLevel.Error, String.Format(CancelMessage, ErrorMessage));

                        Error = true;
                    }

                    // When the engine needs a restart, the restart text is shown; Shutdown
                    // restarts only if DoRestart is also set.
                    if (e.Restart == ApplyRestart.RestartRequired)
                    {
                        RestartRequired = true;
                        Message = DoRestartMessage;
                    }

                    // Set last so that ReadyToLaunch, raised by the Finished setter, sees the
                    // Error and Cancelled values settled above.
                    IsThinking = false;
                    Finished = true;
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    Error = true;

                    e.Result = Result.Abort;

                    Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(Apply);

            System.Action Completed = () =>
            {
                try 
                { 
                    // Without full display the run ends here; with it, the window stays open to
                    // show the result.
                    if (Bootstrapper.Command.Display != Display.Full)
                    {
                        CustomApplication.BootstrapperDispatcher.InvokeShutdown();
                    }             
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    Error = true;

                    e.Result = Result.Abort;

                    Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
                }
            };

            CustomApplication.BootstrapperDispatcher.Invoke(Completed);
        }

        /// <summary>
        /// Progress callbacks come throughout caching and executing, so answering Cancel here stops
        /// the engine soon after the user cancels.
        /// </summary>
        private void Bootstrapper_Progress(object sender, ProgressEventArgs e)
        {
            try 
            { 
                if (Cancelled)
                {
                    e.Result = Result.Cancel;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Error = true;

                e.Result = Result.Abort;

                Bootstrapper.Engine.Log(LogLevel.Error, String.Format(ExceptionMessage, ErrorMessage));
            }
        }

        /// <summary>
        /// Runs when the engine shuts down. It requests a restart when one is required and the user
        /// agreed; otherwise it may start the installed program.
        /// </summary>
        private void Bootstrapper_Shutdown(object sender, ShutdownEventArgs e)
        {
            if (RestartRequired && DoRestart)
            {
                e.Result = Result.Restart;
            }
            else if (Launch)
            {
                String PlusExePath = "";

                // The program path is read from a value under the vendor key in
                // HKEY_LOCAL_MACHINE. A missing key or value, or a path to a file that does not
                // exist, simply skips the launch.
                RegistryKey Root = Registry.LocalMachine.OpenSubKey("SOFTWARE\\RALSALIO Pty Ltd");

                if (Root != null)
                {
                    PlusExePath = (String) Root.GetValue("Plus");
                }

                if (!String.IsNullOrEmpty(PlusExePath) && System.IO.File.Exists(PlusExePath))
                {
                    System.Diagnostics.Process.Start(PlusExePath);
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name when any handler is attached. Callers pass
        /// names as plain strings, so renaming a property means updating every string that refers
        /// to it.
        /// </summary>
        protected void RaisePropertyChanged(String Name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
            }
        }

        #endregion
    }
}
