/*
 * Event data carrying one integer version number, plus the matching handler delegate for raising a
 * version-change event.
 */
using System;

namespace Ralsalio.Sql
{
    public class VersionChangedEventArgs : EventArgs
    {

        private int __currentVersion;

        public int CurrentVersion
        {
            get { return __currentVersion; }
            set { __currentVersion = value; }
        }

        public VersionChangedEventArgs(int CurrentVersion)
        {
            this.CurrentVersion = CurrentVersion;
        }
    }

    public delegate void VersionChangedEventHandler(object sender, VersionChangedEventArgs e);
}
