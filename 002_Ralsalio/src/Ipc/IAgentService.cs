using System.Security;
using System.ServiceModel;

namespace Ralsalio.Ipc
{
    /// <summary>
    /// Named-pipe service of the Agent, called by Plus and the add-in through AppUtil.
    /// SecureString parameters travel as their text (the callers pass DPAPI-protected values)
    /// through SecureStringSurrogate, since WCF cannot carry a SecureString itself.
    /// </summary>
    [ServiceContract]
    [SecureStringSurrogate]
    public interface IAgentService
    {
        /// <summary>
        /// Quit the Agent.
        /// </summary>
        [OperationContract]
        void Exit();

        /// <summary>
        /// Log in with the stored credentials (starting the scheduler if needed).
        /// </summary>
        [OperationContract]
        void LogIn();

        /// <summary>
        /// Log out, stopping the scheduler and optionally waiting for running jobs.
        /// </summary>
        [OperationContract]
        void LogOut(bool WaitForJobs);

        /// <summary>
        /// Use these (protected) credentials without storing them.
        /// </summary>
        [OperationContract]
        void SoftLogIn(SecureString Username, SecureString Password);
    }
}
