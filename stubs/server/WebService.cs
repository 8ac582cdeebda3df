// Stand-in for the product's web service: the operations of stubs/server/PROTOCOL.md over the data folder (a test
// account, signed cards, ads, ratings, showcase, directory), with sessions, database keys and auth codes in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Ralsalio.Stubs.Server
{
    public class WebService
    {
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";
        private readonly StandInServer Server;
        private readonly object Lock = new object();
        private readonly JObject Accounts;
        private readonly JObject Showcases;
        private readonly JObject Directory;
        private readonly Dictionary<string, JObject> Cards = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly AsymmetricCipherKeyPair Key;
        private readonly DateTime Started = DateTime.Now;

        private readonly Dictionary<string, JObject> Sessions = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> DatabaseKeys = new Dictionary<string, string>();
        private readonly Dictionary<string, string> AuthCodes = new Dictionary<string, string>();
        private readonly Dictionary<string, HashSet<string>> Removed = new Dictionary<string, HashSet<string>>();
        /// <summary>Recorded ad clicks: "from>to".</summary>
        public readonly List<string> Clicks = new List<string>();

        public WebService(StandInServer Server)
        {
            this.Server = Server;
            Accounts = Server.ReadData("account.json");
            Showcases = Server.ReadData("showcase.json");
            Directory = Server.ReadData("directory.json");
            foreach (string File in System.IO.Directory.GetFiles(Path.Combine(Server.DataFolder, "cards"), "*.json"))
            {
                JObject Card = Server.ReadData(Path.Combine("cards", Path.GetFileName(File)));
                Card.Remove("about");
                Cards[Path.GetFileNameWithoutExtension(File)] = Card;
            }
            var Generator = new RsaKeyPairGenerator();
            Generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            Key = Generator.GenerateKeyPair();
        }

        public JToken Handle(string Operation, JObject Arguments)
        {
            lock (Lock)
            {
                switch (Operation)
                {
                    case "SignIn": return SignIn(Arguments);
                    case "SignOut": Sessions.Remove(Text(Arguments, "token") ?? ""); return new JObject();
                    case "GrabCard": return GrabCard(Arguments);
                    case "GetPreview": return Deck(Entry(Code(Arguments), "previewcard"));
                    case "GetStub": return GetStub(Arguments);
                    case "CheckRelated": return CheckRelated(Arguments);
                    case "GetAds": return Deck(new JObject { { "ralsaliopreviews", Previews(((JArray)Accounts["ads"]).Select(Ad => (string)Ad), "previewcard") } });
                    case "RemoveCard": return RemoveCard(Arguments);
                    case "UpdatedList": return UpdatedList(Arguments);
                    case "CheckRating": return CheckRating(Arguments);
                    case "GetCert": return GetCert();
                    case "GetSecKey": return GetSecKey(Arguments);
                    case "AdClick": return AdClick(Arguments);
                    case "Showcase": return Showcase(Arguments);
                    case "Search": return Search(Arguments);
                    case "FindMyLocation": return Directory["mylocation"];
                    case "Zendesk": return Zendesk();
                }
                throw new ServiceError(404, null, "Unknown operation " + Operation);
            }
        }

        private static string Text(JObject Arguments, string Name)
        {
            var Token = Arguments[Name];
            return Token == null || Token.Type == JTokenType.Null ? null : (string)Token;
        }

        private JObject Account(string Username)
        {
            return Accounts["accounts"].Children<JObject>().FirstOrDefault(a => string.Equals((string)a["username"], Username, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Gives the account a Plus subscription until Expiry; the in-process caller's own call, served to no client.</summary>
        public void Subscribe(string Username, DateTime Expiry)
        {
            lock (Lock)
            {
                JObject Account = this.Account(Username);
                Account["plus_expiry"] = Expiry.ToString(DateFormat, CultureInfo.InvariantCulture);
                Account["plus_expired"] = false;
            }
        }

        /// <summary>The account of the session token; "session" error without one.</summary>
        private JObject Session(JObject Arguments)
        {
            string Token = Text(Arguments, "token");
            if (Token == null || !Sessions.TryGetValue(Token, out JObject Account))
            {
                throw new ServiceError(401, "session", "Not signed in");
            }
            return Account;
        }

        private static bool Expired(JObject Account)
        {
            var Expiry = (string)Account["plus_expiry"];
            return (bool)Account["plus_expired"] || (Expiry != null && DateTime.Parse(Expiry, CultureInfo.InvariantCulture) < DateTime.Now);
        }

        private IEnumerable<string> AccountCards(JObject Account)
        {
            Removed.TryGetValue((string)Account["userid"], out HashSet<string> Gone);
            return Account["cards"].Select(c => (string)c).Where(c => Gone == null || !Gone.Contains(c));
        }

        private string Code(JObject Arguments)
        {
            string ShortCode = Text(Arguments, "shortcode");
            if (ShortCode == null || !Cards.ContainsKey(ShortCode))
            {
                throw new ServiceError(404, "keycode", string.Format("Unknown short code '{0}'", ShortCode));
            }
            return ShortCode;
        }

        private static string NewSecret()
        {
            var Bytes = new byte[16];
            using (var Random = RandomNumberGenerator.Create()) { Random.GetBytes(Bytes); }
            return BitConverter.ToString(Bytes).Replace("-", "").ToLowerInvariant();
        }

        /*************************************************************************/
        private JObject SignIn(JObject Arguments)
        {
            JObject Account = this.Account(Text(Arguments, "username"));
            bool SignedIn = Account != null && (string)Account["password"] == Text(Arguments, "password");
            var Answer = new JObject { { "signedin", SignedIn } };
            if (!SignedIn)
            {
                Answer["eligible_for_trial"] = Account == null;
                return Answer;
            }
            string Token = NewSecret();
            Sessions[Token] = Account;
            Answer["userid"] = Account["userid"];
            Answer["token"] = Token;
            foreach (string Name in new[] { "eligible_for_trial", "plus_trial", "plus_expiry", "plus_version", "outlook_trial", "outlook_expiry" })
            {
                Answer[Name] = Account[Name];
            }
            Answer["plus_expired"] = Expired(Account);

            string DeviceId = Text(Arguments, "deviceid");
            if (DeviceId != null)
            {
                string Device = (string)Account["userid"] + "/" + DeviceId;
                bool New = !DatabaseKeys.ContainsKey(Device);
                if (New) DatabaseKeys[Device] = NewSecret();
                Answer["databasekey"] = DatabaseKeys[Device];
                Answer["encryptdatabase"] = New;
            }
            return Answer;
        }

        private JObject GrabCard(JObject Arguments)
        {
            JObject Account = Session(Arguments);
            if (Expired(Account))
            {
                throw new ServiceError(403, "subscription", "Plus subscription expired");
            }
            string ShortCode = Code(Arguments);
            if (!AccountCards(Account).Contains(ShortCode, StringComparer.OrdinalIgnoreCase))
            {
                throw new ServiceError(404, "keycode", string.Format("'{0}' is not in the account", ShortCode));
            }
            return Deck(Entry(ShortCode, null));
        }

        private JObject GetStub(JObject Arguments)
        {
            string ShortCode = Code(Arguments);
            JObject Stub = Card(ShortCode, "stubcard");
            return Deck(new JObject { { "ralsaliocard", Stub["ralsaliocard"].DeepClone() }, { "ralsaliopreviews", new JArray(new JObject { { "ralsalio", new JArray(Stub) } }) } });
        }

        private JObject CheckRelated(JObject Arguments)
        {
            var Newer = new JArray();
            foreach (JObject Reference in Arguments["references"] ?? new JArray())
            {
                string ShortCode = Text(Reference, "shortcode");
                if (ShortCode != null && Cards.TryGetValue(ShortCode, out JObject Card)
                    && (int)Card["ralsaliocard"]["cardversion"] > ((int?)Reference["cardversion"] ?? -1))
                {
                    Newer.Add(ShortCode);
                }
            }
            return new JObject { { "shortcodes", Newer } };
        }

        private JObject RemoveCard(JObject Arguments)
        {
            JObject Account = Session(Arguments);
            string UserId = (string)Account["userid"];
            if (!Removed.ContainsKey(UserId)) Removed[UserId] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Removed[UserId].Add(Code(Arguments));
            return new JObject();
        }

        private JObject UpdatedList(JObject Arguments)
        {
            JObject Account = Session(Arguments);
            DateTime Since = DateTime.Parse(Text(Arguments, "since") ?? "1970-01-01", CultureInfo.InvariantCulture);
            var List = new JArray();
            foreach (string ShortCode in AccountCards(Account))
            {
                JToken Card = Cards[ShortCode]["ralsaliocard"];
                DateTime Updated = DateTime.Parse((string)Card["creation_time"], CultureInfo.InvariantCulture);
                if (Updated > Since)
                {
                    List.Add(new JObject { { "shortcode", ShortCode }, { "cardversion", (int)Card["cardversion"] },
                        { "card_expiry", Card["card_expiry"] }, { "archive", false }, { "server_updated", Updated.ToString(DateFormat, CultureInfo.InvariantCulture) } });
                }
            }
            return new JObject { { "cards", List } };
        }

        private JObject CheckRating(JObject Arguments)
        {
            string ShortCode = Text(Arguments, "shortcode");
            var Rating = ShortCode == null ? null : Accounts["ratings"][ShortCode] as JObject;
            if (Rating == null)
            {
                throw new ServiceError(404, "rating", string.Format("No rating for '{0}'", ShortCode));
            }
            var Answer = (JObject)Rating.DeepClone();
            Answer["shortcode"] = ShortCode;
            return Answer;
        }

        private JObject GetCert()
        {
            string PublicKey = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(Key.Public).GetDerEncoded());
            var Versions = Cards.Values.Select(c => (string)c["ralsaliocard"]["schemaversion"]).Distinct();
            return new JObject { { "publickeys", new JArray(Versions.Select(v => new JObject { { "publickey", new JObject { { "schemaversion", v }, { "key", PublicKey } } } })) } };
        }

        /*************************************************************************/
        #region Signed calls
        private static string User(string UserId, string Token) => (UserId ?? "") + (Token ?? "");

        private JObject GetSecKey(JObject Arguments)
        {
            string UserId = Text(Arguments, "userid");
            string Token = Text(Arguments, "token");
            if (string.IsNullOrEmpty(UserId) || (Token != null && !(Sessions.TryGetValue(Token, out JObject Account) && (string)Account["userid"] == UserId)))
            {
                return new JObject { { "authcode", "" } };
            }
            string Code = NewSecret();
            AuthCodes[User(UserId, Token)] = Code;
            return new JObject { { "authcode", Code } };
        }

        /// <summary>True when Hash is the HMAC-SHA512 of Data keyed with cnonce + the user's auth code; then the user gets a new code.</summary>
        private bool Signed(JObject Arguments, string Data, out string NextCode)
        {
            NextCode = "";
            string User = Text(Arguments, "user") ?? "";
            if (!AuthCodes.TryGetValue(User, out string Code))
            {
                return false;
            }
            var Mac = new HMac(new Sha512Digest());
            Mac.Init(new KeyParameter(Encoding.UTF8.GetBytes((Text(Arguments, "cnonce") ?? "") + Code)));
            byte[] Bytes = Encoding.UTF8.GetBytes(Data);
            Mac.BlockUpdate(Bytes, 0, Bytes.Length);
            byte[] Result = new byte[Mac.GetMacSize()];
            Mac.DoFinal(Result, 0);
            if (BitConverter.ToString(Result).Replace("-", "").ToLowerInvariant() != Text(Arguments, "hash"))
            {
                return false;
            }
            NextCode = AuthCodes[User] = NewSecret();
            return true;
        }

        private JObject AdClick(JObject Arguments)
        {
            string From = Text(Arguments, "cardfrom"), To = Text(Arguments, "cardto");
            if (Signed(Arguments, To + From, out string Next))
            {
                Clicks.Add(From + ">" + To);
            }
            return new JObject { { "authcode", Next } };
        }

        private JObject Showcase(JObject Arguments)
        {
            string Category = Text(Arguments, "category") ?? "";
            if (!Signed(Arguments, Category, out string Next))
            {
                return new JObject { { "businessshowcase", new JArray() }, { "authcode", "" } };
            }
            return new JObject { { "businessshowcase", Showcases["categories"][Category] ?? new JArray() }, { "authcode", Next } };
        }
        #endregion

        /*************************************************************************/
        #region Directory and help desk
        private JObject Search(JObject Arguments)
        {
            string What = (Text(Arguments, "what") ?? "").Trim().ToLowerInvariant();
            string Where = (Text(Arguments, "where") ?? "").Trim();
            string Location = "", GeoCode = Text(Arguments, "geocode") ?? "";
            if (Where.Length == 0)
            {
                Location = (string)Directory["mylocation"]["city"];
                if (GeoCode.Length == 0) GeoCode = (string)Directory["mylocation"]["geocode"];
            }
            else if (Directory["places"][Where.ToLowerInvariant()] != null)
            {
                Location = Where;
                GeoCode = (string)Directory["places"][Where.ToLowerInvariant()];
            }
            var Hits = new JArray();
            if (Location.Length > 0)
            {
                foreach (JObject Hit in Directory["hits"])
                {
                    string Text = string.Format("{0} {1} {2}", Hit["title"], Hit["tags"], Hit["description"]).ToLowerInvariant();
                    bool Here = Where.Length == 0 || string.Equals((string)Hit["city"], Where, StringComparison.OrdinalIgnoreCase);
                    if (Here && (What.Length == 0 || What.Split(' ').All(Word => Text.Contains(Word))))
                    {
                        Hits.Add(Hit);
                    }
                }
            }
            var Suggest = new JArray();
            foreach (string Tag in Directory["hits"].SelectMany(h => ((string)h["tags"]).Split(',')).Distinct())
            {
                if (What.Length > 0 && Tag.StartsWith(What.Substring(0, 1)) && Tag != What)
                    Suggest.Add(new JObject { { "text", Tag }, { "score", 1.0 }, { "freq", 1 } });
            }
            return new JObject { { "results", Hits }, { "hits", Hits.Count }, { "suggest", Suggest }, { "location", Location }, { "geocode", GeoCode } };
        }

        private JObject Zendesk()
        {
            JObject HelpDesk = Server.ReadData("helpdesk.json");
            return new JObject { { "zendesk", new JObject {
                { "site", Server.Site }, { "apiuser", HelpDesk["apiuser"] }, { "apikey", HelpDesk["apikey"] },
                { "anonymous_name", HelpDesk["anonymous_name"] }, { "anonymous_email", HelpDesk["anonymous_email"] } } } };
        }
        #endregion

        /*************************************************************************/
        #region Signed decks
        private static JObject Deck(params JObject[] Entries) => new JObject { { "ralsalio", new JArray(Entries) } };

        /// <summary>A card with its previews: the cards its images link to (related cards).</summary>
        private JObject Entry(string ShortCode, string Flag)
        {
            JObject Entry = Card(ShortCode, Flag);
            var Related = (Cards[ShortCode]["ralsaliocard"]["images"] ?? new JArray()).Select(i => (string)i["shortcode"]).Where(c => !string.IsNullOrEmpty(c) && Cards.ContainsKey(c));
            Entry["ralsaliopreviews"] = Previews(Related, "previewcard");
            return Entry;
        }

        private JArray Previews(IEnumerable<string> ShortCodes, string Flag)
        {
            return new JArray(ShortCodes.Select(c => new JObject { { "ralsalio", new JArray(Card(c, Flag)) } }));
        }

        /// <summary>
        /// The card signed with the server's key: each image checksum over the base64 of the image bytes served, then the
        /// card checksum over the verifiable JSON the client checks (Base.VerifiableJson(false, true)).
        /// </summary>
        private JObject Card(string ShortCode, string Flag)
        {
            var Card = (JObject)Cards[ShortCode].DeepClone();
            JObject Body = (JObject)Card["ralsaliocard"];
            if (Flag != null) Body[Flag] = true;
            foreach (JObject Image in (JArray)Body["images"] ?? new JArray())
            {
                string File = Path.Combine(Server.DataFolder, "images", Path.GetFileName((string)Image["image"]));
                Image["checksum"] = Sign(Convert.ToBase64String(System.IO.File.ReadAllBytes(File)));
            }
            Body["checksum"] = "";
            Body["checksum"] = Sign(Ralsalio.Card.Base.JsonToCard(Card).VerifiableJson(false, true));
            return Card;
        }

        private string Sign(string Text)
        {
            ISigner Signer = SignerUtilities.GetSigner("SHA1WithRSAEncryption");
            Signer.Init(true, Key.Private);
            byte[] Bytes = Encoding.UTF8.GetBytes(Text);
            Signer.BlockUpdate(Bytes, 0, Bytes.Length);
            return Convert.ToBase64String(Signer.GenerateSignature());
        }
        #endregion
    }
}
