// Stand-in for the product's web service and help desk: an HttpListener on 127.0.0.1 that hands each request to the
// web service (POST {path}/{Operation}), the image store (GET /images/{file}) or the help desk (/api/v2/...).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Stubs.Server
{
    /// <summary>A failed call: the status and the error code/message sent back as {"error":{...}}.</summary>
    public class ServiceError : Exception
    {
        public int Status { get; }
        public string Code { get; }
        public ServiceError(int Status, string Code, string Message) : base(Message) { this.Status = Status; this.Code = Code; }
    }

    public class StandInServer : IDisposable
    {
        public static string DefaultDataFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData");

        public int Port { get; }
        public string DataFolder { get; }
        /// <summary>Base address that the served card, image and help-desk links point at.</summary>
        public string Site => string.Format("http://127.0.0.1:{0}", Port);

        /// <summary>Ad clicks recorded ("from>to") and help-desk tickets filed, for whoever started the server.</summary>
        public System.Collections.Generic.List<string> Clicks => Service.Clicks;
        public System.Collections.Generic.Dictionary<int, JObject> HelpDeskTickets => HelpDesk.Tickets;

        private readonly HttpListener Listener = new HttpListener();
        private readonly WebService Service;
        private readonly HelpDesk HelpDesk;
        private Thread Loop;

        public StandInServer(int Port, string DataFolder)
        {
            this.Port = Port;
            this.DataFolder = DataFolder;
            Service = new WebService(this);
            HelpDesk = new HelpDesk(this);
            Listener.Prefixes.Add(Site + "/");
        }

        /// <summary>Gives the account a Plus subscription until Expiry (no account has one otherwise; no client can ask for it).</summary>
        public void Subscribe(string Username, DateTime Expiry)
        {
            Service.Subscribe(Username, Expiry);
        }

        public JObject ReadData(string Name)
        {
            return Parse(File.ReadAllText(Path.Combine(DataFolder, Name)).Replace("{site}", Site));
        }

        public void Start()
        {
            Listener.Start();
            Loop = new Thread(Listen) { IsBackground = true, Name = "Stand-in server" };
            Loop.Start();
        }

        private void Listen()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext Context;
                try { Context = Listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(Context));
            }
        }

        private void Handle(HttpListenerContext Context)
        {
            var Request = Context.Request;
            var Response = Context.Response;
            try
            {
                string Path = Request.Url.AbsolutePath;
                string Body;
                using (var Reader = new StreamReader(Request.InputStream, Encoding.UTF8)) { Body = Reader.ReadToEnd(); }

                if (Path.StartsWith("/images/") && Request.HttpMethod == "GET")
                {
                    string File = System.IO.Path.Combine(DataFolder, "images", System.IO.Path.GetFileName(Path));
                    if (!System.IO.File.Exists(File)) throw new ServiceError(404, null, "No such image");
                    Send(Response, 200, "image/png", System.IO.File.ReadAllBytes(File));
                }
                else if (Path.StartsWith("/api/v2/"))
                {
                    var Answer = HelpDesk.Handle(Request.HttpMethod, Path.Substring("/api/v2/".Length), Request.Url.Query, Request.Headers["Authorization"], Body, out int Status);
                    SendJson(Response, Status, Answer);
                }
                else if (Request.HttpMethod == "POST")
                {
                    string Operation = Path.Substring(Path.LastIndexOf('/') + 1);
                    JObject Arguments = string.IsNullOrWhiteSpace(Body) ? new JObject() : Parse(Body);
                    SendJson(Response, 200, Service.Handle(Operation, Arguments));
                }
                else
                {
                    throw new ServiceError(404, null, "Not found");
                }
            }
            catch (ServiceError e)
            {
                SendJson(Response, e.Status, new JObject { { "error", new JObject { { "code", e.Code }, { "message", e.Message } } } });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { SendJson(Response, 500, new JObject { { "error", new JObject { { "code", null }, { "message", e.Message } } } }); } catch (Exception) { }
            }
        }

        /// <summary>Dates stay the strings the client sent.</summary>
        public static JObject Parse(string Text)
        {
            using (var Reader = new JsonTextReader(new StringReader(Text)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(Reader);
            }
        }

        private static void SendJson(HttpListenerResponse Response, int Status, JToken Answer)
        {
            Send(Response, Status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Answer == null ? "" : Answer.ToString(Formatting.None)));
        }

        private static void Send(HttpListenerResponse Response, int Status, string ContentType, byte[] Data)
        {
            Response.StatusCode = Status;
            Response.ContentType = ContentType;
            Response.ContentLength64 = Data.Length;
            Response.OutputStream.Write(Data, 0, Data.Length);
            Response.OutputStream.Close();
        }

        public void Dispose()
        {
            if (Listener.IsListening) Listener.Stop();
            Listener.Close();
        }
    }
}
