using System;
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
}
