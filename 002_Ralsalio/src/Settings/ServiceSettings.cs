/*
 * Reads the web service connection settings from a JSON file and builds a base URL from them. Each
 * getter looks up a dotted key on every access and falls back to a built-in default, so the values
 * reflect the file as it was parsed in the constructor.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Security;
using System.Windows.Forms;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Settings
{
    public class ServiceSettings
    {
        public string ServiceSettingsPath { get; private set; }
        private JObject JsonObject { get; set; }

        // Get Service Settings
        public string Host { get { return JsonUtil.JsonEmptyString(JsonObject, "Service.Host", "api.service.example"); } }
        public int Port { get { return JsonUtil.JsonInt(JsonObject, "Service.Port", 443).Value; } }
        public Ralsalio.Web.ServiceProtocol Protocol { get { return (Ralsalio.Web.ServiceProtocol)JsonUtil.JsonEnumString(JsonObject, "Service.Protocol", typeof(Ralsalio.Web.ServiceProtocol), Ralsalio.Web.ServiceProtocol.Https); } }
        public string Path
        {
            get
            {
                // Remove leading/trailing slashes
                var path = JsonUtil.JsonEmptyString(JsonObject, "Service.Path", "webservices-v1.4");
                // Strips every leading slash but at most one trailing slash, so "/v1//" becomes
                // "v1/".
                while (path.StartsWith("/") && path.Length > 0) { path = path.Substring(1, path.Length - 1); }
                if (path.EndsWith("/") && path.Length > 0) { path = path.Substring(0, path.Length - 1); }
                return path;
            }
        }
        public string SchemaVersion { get { return JsonUtil.JsonEmptyString(JsonObject, "Service.SchemaVersion", "1.3"); } }
        public string Url { get { return string.Format("{0}://{1}:{2}/{3}/", Protocol.ToString().ToLower(), Host, Port, Path); } }
        public SecureString ApiKey { get { return Util.ToSecureString("YOUR-SERVICE-API-KEY"); } }

        /// <summary>
        /// JObject.Parse throws on a file that is not valid JSON, and then construction fails
        /// instead of falling back to defaults.
        /// </summary>
        public ServiceSettings(string ServiceSettingsPath)
        {
            this.ServiceSettingsPath = ServiceSettingsPath;
            // Values come from the settings file when it exists; every getter falls back to its
            // default for keys the file lacks (or when there is no file).
            JsonObject = File.Exists(ServiceSettingsPath) ? JObject.Parse(File.ReadAllText(ServiceSettingsPath)) : new JObject();
        }
    }
}
