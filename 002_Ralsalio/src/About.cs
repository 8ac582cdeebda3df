/*
 * Holds descriptive metadata and a logo location for an About view, and notifies data-bound
 * listeners through INotifyPropertyChanged whenever one of the stored values changes. Each
 * settable property keeps its value in a private backing field and raises PropertyChanged with its
 * own name only when a different value is assigned. AssemblyVersionDisplay stores nothing; it is
 * computed from AssemblyVersion on each read.
 */
namespace Ralsalio {
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Container for data used throughout About.xaml
    /// </summary>
    public class About : INotifyPropertyChanged {
        /// <summary>
        /// Backing fields for the notifying properties below, all null until assigned; they are
        /// written only through the property setters so that every change raises a notification.
        /// </summary>
        private string mAssemblyTitle;
        private string mAssemblyVersion;
        private string mAssemblyDescription;
        private string mAssemblyProduct;
        private string mAssemblyCopyright;
        private string mAssemblyCompany;
        private Uri mLogoSource;

        /// <summary>
        /// Process-wide shared instance; nothing in this class assigns it, so it stays null until
        /// some caller sets it.
        /// </summary>
        public static About Current { get; set; }

        /// <summary>
        /// User-friendly name for this installation
        /// </summary>
        public string AssemblyTitle {
            get { return mAssemblyTitle; }
            set {
                // Strings compare by value here, so assigning an equal string again changes
                // nothing and raises no event, which avoids redundant UI refreshes.
                if (mAssemblyTitle != value) {
                    mAssemblyTitle = value;
                    OnPropertyChanged("AssemblyTitle");
                }
            }
        }

        /// <summary>
        /// Raw assembly version - Major.Minor.Build.Revision
        /// </summary>
        public string AssemblyVersion {
            get { return mAssemblyVersion; }
            set {
                if (mAssemblyVersion != value) {
                    mAssemblyVersion = value;
                    OnPropertyChanged("AssemblyVersion");
                }
            }
        }

        /// <summary>
        /// User-friendly version - Version Major.Minor Build Build
        /// </summary>
        public string AssemblyVersionDisplay {
            get {
                string[] AssemblyParts = System.Text.RegularExpressions.Regex.Split(AssemblyVersion, @"\.");
                return string.Format("Version {0}.{1} Build {2}", AssemblyParts[0], AssemblyParts[1], AssemblyParts[2]);
            }
        }

        /// <summary>
        /// Assembly description
        /// </summary>
        public string AssemblyDescription {
            get { return mAssemblyDescription; }
            set {
                if (mAssemblyDescription != value) {
                    mAssemblyDescription = value;
                    OnPropertyChanged("AssemblyDescription");
                }
            }
        }

        /// <summary>
        /// Assembly product name
        /// </summary>
        public string AssemblyProduct {
            get { return mAssemblyProduct; }
            set {
                if (mAssemblyProduct != value) {
                    mAssemblyProduct = value;
                    OnPropertyChanged("AssemblyProduct");
                }
            }
        }

        /// <summary>
        /// Assembly copyright statement
        /// </summary>
        public string AssemblyCopyright {
            get { return mAssemblyCopyright; }
            set {
                if (mAssemblyCopyright != value) {
                    mAssemblyCopyright = value;
                    OnPropertyChanged("AssemblyCopyright");
                }
            }
        }

        /// <summary>
        /// Assembly copyright company
        /// </summary>
        public string AssemblyCompany {
            get { return mAssemblyCompany; }
            set {
                if (mAssemblyCompany != value) {
                    mAssemblyCompany = value;
                    OnPropertyChanged("AssemblyCompany");
                }
            }
        }

        /// <summary>
        /// Location and filename for Logo image
        /// </summary>
        public Uri LogoResource {
            get { return mLogoSource; }
            set {
                // Uri overloads the inequality operator, so two Uri objects with the same address
                // count as equal and raise no event.
                if (mLogoSource != value) {
                    mLogoSource = value;
                    OnPropertyChanged("LogoResource");
                }
            }
        }

        /// <summary>
        /// Handle for INotifyProperyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Fires PropertyChanged events
        /// </summary>
        /// <param name="Name">Name of property which changed</param>
        protected void OnPropertyChanged(string Name) {
            // The event field is null when no handler is subscribed, so the check avoids a
            // NullReferenceException when nothing is bound.
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(Name));
            }
        }
    }
}
