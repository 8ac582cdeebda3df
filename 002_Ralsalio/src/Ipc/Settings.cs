/*
 * Holds the name of the pipe for one service in one session.
 */
using Ralsalio;

namespace Ralsalio.Ipc
{
    public class Settings
    {
        private string BaseUri { get { return "net.pipe://localhost"; } }
        public string NamedPipe { get { return string.Format("{0}/{1}-{2}", BaseUri, ServiceName, SessionId); } }
        public string ProcessName { get; set; }
        public string ServiceName { get; set; }
        public int SessionId { get; set; }

        public Settings(string ServiceName, int SessionId)
        {
            this.ServiceName = ServiceName;
            this.SessionId = SessionId;
        }
    }
}
