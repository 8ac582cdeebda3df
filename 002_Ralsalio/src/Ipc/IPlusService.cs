using System.Collections.Generic;
using System.ServiceModel;

namespace Ralsalio.Ipc
{
    /// <summary>
    /// Named-pipe service of Plus, called by the Agent through PlusClient.
    /// </summary>
    [ServiceContract]
    public interface IPlusService
    {
        /// <summary>
        /// The Agent's log-in state changed (null = unknown).
        /// </summary>
        [OperationContract]
        void LoggedIn(bool? IsLoggedIn, bool UsernameChanged);

        /// <summary>
        /// These cards were changed by the Agent.
        /// </summary>
        [OperationContract]
        void CardsUpdated(List<string> ShortCodes);
    }
}
