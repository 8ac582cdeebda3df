using System;

namespace Ralsalio
{
    /// <summary>
    /// Product and company names used in user-facing text; each "R" variant is built from RalsalioR
    /// so it carries the registered mark, and the plain variant is built from Ralsalio without it.
    /// </summary>
    public class Product
    {
        public static string CompanyName
        {
            get
            {
                // The full legal name, spelled out on its own rather than built from Ralsalio.
                return "RALSALIO Pty Ltd";
            }
        }

        /// <summary>
        /// Base name that every unmarked product name below is built from; changing it renames all
        /// of them.
        /// </summary>
        public static string Ralsalio
        {
            get
            {
                return "RALSALIO";
            }
        }

        /// <summary>
        /// Base name for the marked variants; every property ending in R formats its suffix onto
        /// this value.
        /// </summary>
        public static string RalsalioR
        {
            get
            {
                return "RALSALIO®";
            }
        }

        public static string Agent
        {
            get
            {
                // Example: Agent gives "RALSALIO Agent", and AgentR gives the same suffix after
                // the marked name.
                return String.Format("{0} Agent", Ralsalio);
            }
        }

        public static string AgentR
        {
            get
            {
                return String.Format("{0} Agent", RalsalioR);
            }
        }

        public static string Plus
        {
            get
            {
                return String.Format("{0} Plus", Ralsalio);
            }
        }

        public static string PlusR
        {
            get
            {
                return String.Format("{0} Plus", RalsalioR);
            }
        }

        public static string OutlookAddIn
        {
            get
            {
                return String.Format("{0} Outlook Add-in", Ralsalio);
            }
        }

        public static string OutlookAddInR
        {
            get
            {
                return String.Format("{0} Outlook Add-in", RalsalioR);
            }
        }

        public static string Shell
        {
            get
            {
                return String.Format("{0} Shell", Ralsalio);
            }
        }

        public static string ShellR
        {
            get
            {
                return String.Format("{0} Shell", RalsalioR);
            }
        }

        public static string Installer
        {
            get
            {
                return String.Format("{0} Installer", Ralsalio);
            }
        }

        public static string InstallerR
        {
            get
            {
                return String.Format("{0} Installer", RalsalioR);
            }
        }

        public static string Bootstrapper
        {
            get
            {
                return String.Format("{0} Bootstrapper", Ralsalio);
            }
        }

        public static string BootstrapperR
        {
            get
            {
                return String.Format("{0} Bootstrapper", RalsalioR);
            }
        }

        /// <summary>
        /// The suffix pattern is the same throughout: Ralsalio or RalsalioR, a space, then the
        /// product suffix.
        /// </summary>
        public static string BusinessDirectory
        {
            get
            {
                return String.Format("{0} Business Directory", Ralsalio);
            }
        }

        public static string BusinessDirectoryR
        {
            get
            {
                return String.Format("{0} Business Directory", RalsalioR);
            }
        }
    }
}
