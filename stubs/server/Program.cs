// Stand-in for the product's web service and help desk: the command-line start of the stand-in server.
using System;
using System.IO;
using System.Threading;

namespace Ralsalio.Stubs.Server
{
    public static class Program
    {
        /// <summary>Stubs.Server PORT [DATA-FOLDER]: serves on http://127.0.0.1:PORT/ until Ctrl-C.</summary>
        public static int Main(string[] Args)
        {
            if (Args.Length < 1 || !int.TryParse(Args[0], out int Port))
            {
                Console.Error.WriteLine("usage: Stubs.Server PORT [DATA-FOLDER]");
                return 2;
            }
            string Data = Args.Length > 1 ? Args[1] : StandInServer.DefaultDataFolder;
            var Stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; Stop.Set(); };
            using (var Server = new StandInServer(Port, Data))
            {
                Server.Start();
                Console.WriteLine("Stand-in server on {0} (data: {1})", Server.Site, Path.GetFullPath(Data));
                Stop.WaitOne();
            }
            return 0;
        }
    }
}
