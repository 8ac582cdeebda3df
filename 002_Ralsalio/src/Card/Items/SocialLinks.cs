using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Ralsalio.Card.Items;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Search;

namespace Ralsalio.Card.Items
{
    public class SocialLinks
    {

        /// <summary>
        /// Prefix of every Lucene field this class writes and reads, joined to the property name
        /// with a dot, e.g. "SocialLinks.Facebook". Documents written under another prefix give
        /// FromDocument no matching fields, so every handle reads back as null.
        /// </summary>
        public const string cKeyName = "SocialLinks";

        /// <summary>
        /// Skype1 is stored under the JSON key skype but the Lucene field SocialLinks.Skype1, while
        /// Skype2 uses skype2 in JSON, so the key cannot be derived from the property name by
        /// lower-casing alone.
        /// </summary>
        public string Skype1 { get; set; }

        public string Skype2 { get; set; }

        public string Facebook { get; set; }

        public string Twitter { get; set; }

        public string Xing { get; set; }

        public string Cyworld { get; set; }

        public string LinkedIn { get; set; }

        public string Aim { get; set; }

        public string Icq { get; set; }

        public string Msn { get; set; }

        public string Gplus { get; set; }

        public string FourSquare { get; set; }

        public string HeyTell { get; set; }

        public string Yahoo { get; set; }

        public string GoogleTalk { get; set; }

        public string GaduGadu { get; set; }

        public string YahooJapan { get; set; }

        public string Qq { get; set; }

        public string Nateon { get; set; }

        public string Hyves { get; set; }

        public string Orkut { get; set; }

        public string Mixi { get; set; }

        public string Qip { get; set; }

        public string RediffBol { get; set; }

        public string Vkontakte { get; set; }

        public string Ebuddy { get; set; }

        public string MailRuAgent { get; set; }

        public string Ebay { get; set; }

        /// <summary>
        /// Weibo and the nine handles after it, through YouTube, are the keys VerifiableJsonVersion
        /// removes for schema versions below 1.2; the handles declared above are kept at every
        /// version.
        /// </summary>
        public string Weibo { get; set; }

        public string MySpace { get; set; }

        public string Flickr { get; set; }

        public string Instagram { get; set; }

        public string Kakao { get; set; }

        public string Pinterest { get; set; }

        public string Tumblr { get; set; }

        public string Vimeo { get; set; }

        public string WeChat { get; set; }

        public string YouTube { get; set; }

        /// <summary>
        /// True when every one of the 38 handles is null or the empty string, so a card whose
        /// handles are all "" counts as having none.
        /// </summary>
        public bool None
        {
            get
            {
                // The && chain stops at the first filled handle, e.g. a set Skype1 makes the
                // result false without testing the other 37. StripJson's final test checks only
                // for null, so on an all-empty-string object None is true while StripJson keeps
                // the social entry.
                return string.IsNullOrEmpty(Skype1)
                && string.IsNullOrEmpty(Skype2)
                && string.IsNullOrEmpty(Facebook)
                && string.IsNullOrEmpty(Twitter)
                && string.IsNullOrEmpty(Xing)
                && string.IsNullOrEmpty(Cyworld)
                && string.IsNullOrEmpty(LinkedIn)
                && string.IsNullOrEmpty(Aim)
                && string.IsNullOrEmpty(Icq)
                && string.IsNullOrEmpty(Msn)
                && string.IsNullOrEmpty(Gplus)
                && string.IsNullOrEmpty(FourSquare)
                && string.IsNullOrEmpty(HeyTell)
                && string.IsNullOrEmpty(Yahoo)
                && string.IsNullOrEmpty(GoogleTalk)
                && string.IsNullOrEmpty(GaduGadu)
                && string.IsNullOrEmpty(YahooJapan)
                && string.IsNullOrEmpty(Qq)
                && string.IsNullOrEmpty(Nateon)
                && string.IsNullOrEmpty(Hyves)
                && string.IsNullOrEmpty(Orkut)
                && string.IsNullOrEmpty(Mixi)
                && string.IsNullOrEmpty(Qip)
                && string.IsNullOrEmpty(RediffBol)
                && string.IsNullOrEmpty(Vkontakte)
                && string.IsNullOrEmpty(Ebuddy)
                && string.IsNullOrEmpty(MailRuAgent)
                && string.IsNullOrEmpty(Ebay)
                && string.IsNullOrEmpty(Weibo)
                && string.IsNullOrEmpty(MySpace)
                && string.IsNullOrEmpty(Flickr)
                && string.IsNullOrEmpty(Instagram)
                && string.IsNullOrEmpty(Kakao)
                && string.IsNullOrEmpty(Pinterest)
                && string.IsNullOrEmpty(Tumblr)
                && string.IsNullOrEmpty(Vimeo)
                && string.IsNullOrEmpty(WeChat)
                && string.IsNullOrEmpty(YouTube);
            }
        }

        /// <summary>
        /// A fresh instance has every handle null, so None is true until something is assigned.
        /// </summary>
        public SocialLinks()
        {
            Initialise();
        }

        /// <summary>
        /// Chaining to this() runs Initialise before FromJson, though FromJson then assigns all 38
        /// handles again.
        /// </summary>
        public SocialLinks(JObject JsonObject) : this()
        {
            // FromJson is virtual, so a derived override runs here before the derived
            // constructor's own body and cannot rely on anything that body sets.
            FromJson(JsonObject);
        }

        /// <summary>
        /// Same order as the JSON constructor: clear every handle, then read the stored fields;
        /// FromDocument is virtual too, so an override also runs before any derived constructor
        /// body.
        /// </summary>
        public SocialLinks(Document Document) : this()
        {
            // A handle with no stored field comes back null, because Lucene's Document.Get returns
            // null for a field name the document lacks.
            FromDocument(Document);
        }

        public void Initialise()
        {
            Skype1 = null;
            Skype2 = null;
            Facebook = null;
            Twitter = null;
            Xing = null;
            Cyworld = null;
            LinkedIn = null;
            Aim = null;
            Icq = null;
            Msn = null;
            Gplus = null;
            FourSquare = null;
            HeyTell = null;
            Yahoo = null;
            GoogleTalk = null;
            GaduGadu = null;
            YahooJapan = null;
            Qq = null;
            Nateon = null;
            Hyves = null;
            Orkut = null;
            Mixi = null;
            Qip = null;
            RediffBol = null;
            Vkontakte = null;
            Ebuddy = null;
            MailRuAgent = null;
            Ebay = null;
            Weibo = null;
            MySpace = null;
            Flickr = null;
            Instagram = null;
            Kakao = null;
            Pinterest = null;
            Tumblr = null;
            Vimeo = null;
            WeChat = null;
            YouTube = null;
        }

        /// <summary>
        /// Reads each handle from its dotted path under ralsaliocard.social. Skype1 maps to the key
        /// "skype" and not "skype1", so renaming a property must not change its JSON key.
        /// </summary>
        protected virtual void FromJson(JObject JsonObject)
        {
            // Each assignment replaces the handle with whatever JsonEmptyString gives for its
            // path, so no value set before the call survives. If a path here differs from the key
            // ToJsonObject writes, a card written and read back loses that handle.
            Skype1 = JsonObject.JsonEmptyString("ralsaliocard.social.skype");
            Skype2 = JsonObject.JsonEmptyString("ralsaliocard.social.skype2");
            Facebook = JsonObject.JsonEmptyString("ralsaliocard.social.facebook");
            Twitter = JsonObject.JsonEmptyString("ralsaliocard.social.twitter");
            Xing = JsonObject.JsonEmptyString("ralsaliocard.social.xing");
            Cyworld = JsonObject.JsonEmptyString("ralsaliocard.social.cyworld");
            LinkedIn = JsonObject.JsonEmptyString("ralsaliocard.social.linkedin");
            Aim = JsonObject.JsonEmptyString("ralsaliocard.social.aim");
            Icq = JsonObject.JsonEmptyString("ralsaliocard.social.icq");
            Msn = JsonObject.JsonEmptyString("ralsaliocard.social.msn");
            Gplus = JsonObject.JsonEmptyString("ralsaliocard.social.gplus");
            FourSquare = JsonObject.JsonEmptyString("ralsaliocard.social.foursquare");
            HeyTell = JsonObject.JsonEmptyString("ralsaliocard.social.heytell");
            Yahoo = JsonObject.JsonEmptyString("ralsaliocard.social.yahoo");
            GoogleTalk = JsonObject.JsonEmptyString("ralsaliocard.social.googletalk");
            GaduGadu = JsonObject.JsonEmptyString("ralsaliocard.social.gadugadu");
            YahooJapan = JsonObject.JsonEmptyString("ralsaliocard.social.yahoojapan");
            Qq = JsonObject.JsonEmptyString("ralsaliocard.social.qq");
            Nateon = JsonObject.JsonEmptyString("ralsaliocard.social.nateon");
            Hyves = JsonObject.JsonEmptyString("ralsaliocard.social.hyves");
            Orkut = JsonObject.JsonEmptyString("ralsaliocard.social.orkut");
            Mixi = JsonObject.JsonEmptyString("ralsaliocard.social.mixi");
            Qip = JsonObject.JsonEmptyString("ralsaliocard.social.qip");
            RediffBol = JsonObject.JsonEmptyString("ralsaliocard.social.rediffbol");
            Vkontakte = JsonObject.JsonEmptyString("ralsaliocard.social.vkontakte");
            Ebuddy = JsonObject.JsonEmptyString("ralsaliocard.social.ebuddy");
            MailRuAgent = JsonObject.JsonEmptyString("ralsaliocard.social.mailruagent");
            Ebay = JsonObject.JsonEmptyString("ralsaliocard.social.ebay");
            Weibo = JsonObject.JsonEmptyString("ralsaliocard.social.weibo");
            MySpace = JsonObject.JsonEmptyString("ralsaliocard.social.myspace");
            Flickr = JsonObject.JsonEmptyString("ralsaliocard.social.flickr");
            Instagram = JsonObject.JsonEmptyString("ralsaliocard.social.instagram");
            Kakao = JsonObject.JsonEmptyString("ralsaliocard.social.kakao");
            Pinterest = JsonObject.JsonEmptyString("ralsaliocard.social.pinterest");
            Tumblr = JsonObject.JsonEmptyString("ralsaliocard.social.tumblr");
            Vimeo = JsonObject.JsonEmptyString("ralsaliocard.social.vimeo");
            WeChat = JsonObject.JsonEmptyString("ralsaliocard.social.wechat");
            YouTube = JsonObject.JsonEmptyString("ralsaliocard.social.youtube");
        }

        /// <summary>
        /// Edits the given JSON tree, not this object. For each null handle, the matching key under
        /// ralsaliocard.social is removed, and if all 38 handles are null the social entry goes
        /// too. A handle that holds any value, even the empty string, leaves its key in place. Keys
        /// under social that none of these handles name are never touched.
        /// </summary>
        public virtual void StripJson(JObject JsonObject)
        {
            // The path is looked up twice, once to test and once to remove. If the key or any part
            // of its path is absent, the condition is false and nothing happens, so stripping a
            // tree without ralsaliocard or social does nothing.
            if (Skype1 == null && JsonObject.SelectToken("ralsaliocard.social.skype") != null)
            {
                // SelectToken finds the property's value, whose Parent is the JProperty itself, so
                // removing the parent deletes key and value together from the social object.
                JsonObject.SelectToken("ralsaliocard.social.skype").Parent.Remove();
            }

            // Skype2 uses the key skype2, while Skype1 above uses skype.
            if (Skype2 == null && JsonObject.SelectToken("ralsaliocard.social.skype2") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.skype2").Parent.Remove();
            }

            if (Facebook == null && JsonObject.SelectToken("ralsaliocard.social.facebook") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.facebook").Parent.Remove();
            }

            if (Twitter == null && JsonObject.SelectToken("ralsaliocard.social.twitter") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.twitter").Parent.Remove();
            }

            if (Xing == null && JsonObject.SelectToken("ralsaliocard.social.xing") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.xing").Parent.Remove();
            }

            if (Cyworld == null && JsonObject.SelectToken("ralsaliocard.social.cyworld") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.cyworld").Parent.Remove();
            }

            if (LinkedIn == null && JsonObject.SelectToken("ralsaliocard.social.linkedin") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.linkedin").Parent.Remove();
            }

            if (Aim == null && JsonObject.SelectToken("ralsaliocard.social.aim") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.aim").Parent.Remove();
            }

            if (Icq == null && JsonObject.SelectToken("ralsaliocard.social.icq") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.icq").Parent.Remove();
            }

            if (Msn == null && JsonObject.SelectToken("ralsaliocard.social.msn") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.msn").Parent.Remove();
            }

            if (Gplus == null && JsonObject.SelectToken("ralsaliocard.social.gplus") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.gplus").Parent.Remove();
            }

            if (FourSquare == null && JsonObject.SelectToken("ralsaliocard.social.foursquare") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.foursquare").Parent.Remove();
            }

            if (HeyTell == null && JsonObject.SelectToken("ralsaliocard.social.heytell") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.heytell").Parent.Remove();
            }

            if (Yahoo == null && JsonObject.SelectToken("ralsaliocard.social.yahoo") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.yahoo").Parent.Remove();
            }

            if (GoogleTalk == null && JsonObject.SelectToken("ralsaliocard.social.googletalk") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.googletalk").Parent.Remove();
            }

            if (GaduGadu == null && JsonObject.SelectToken("ralsaliocard.social.gadugadu") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.gadugadu").Parent.Remove();
            }

            if (YahooJapan == null && JsonObject.SelectToken("ralsaliocard.social.yahoojapan") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.yahoojapan").Parent.Remove();
            }

            if (Qq == null && JsonObject.SelectToken("ralsaliocard.social.qq") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.qq").Parent.Remove();
            }

            if (Nateon == null && JsonObject.SelectToken("ralsaliocard.social.nateon") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.nateon").Parent.Remove();
            }

            if (Hyves == null && JsonObject.SelectToken("ralsaliocard.social.hyves") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.hyves").Parent.Remove();
            }

            if (Orkut == null && JsonObject.SelectToken("ralsaliocard.social.orkut") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.orkut").Parent.Remove();
            }

            if (Mixi == null && JsonObject.SelectToken("ralsaliocard.social.mixi") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.mixi").Parent.Remove();
            }

            if (Qip == null && JsonObject.SelectToken("ralsaliocard.social.qip") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.qip").Parent.Remove();
            }

            if (RediffBol == null && JsonObject.SelectToken("ralsaliocard.social.rediffbol") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.rediffbol").Parent.Remove();
            }

            if (Vkontakte == null && JsonObject.SelectToken("ralsaliocard.social.vkontakte") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.vkontakte").Parent.Remove();
            }

            if (Ebuddy == null && JsonObject.SelectToken("ralsaliocard.social.ebuddy") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.ebuddy").Parent.Remove();
            }

            if (MailRuAgent == null && JsonObject.SelectToken("ralsaliocard.social.mailruagent") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.mailruagent").Parent.Remove();
            }

            if (Ebay == null && JsonObject.SelectToken("ralsaliocard.social.ebay") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.ebay").Parent.Remove();
            }

            if (Weibo == null && JsonObject.SelectToken("ralsaliocard.social.weibo") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.weibo").Parent.Remove();
            }

            if (MySpace == null && JsonObject.SelectToken("ralsaliocard.social.myspace") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.myspace").Parent.Remove();
            }

            if (Flickr == null && JsonObject.SelectToken("ralsaliocard.social.flickr") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.flickr").Parent.Remove();
            }

            if (Instagram == null && JsonObject.SelectToken("ralsaliocard.social.instagram") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.instagram").Parent.Remove();
            }

            if (Kakao == null && JsonObject.SelectToken("ralsaliocard.social.kakao") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.kakao").Parent.Remove();
            }

            if (Pinterest == null && JsonObject.SelectToken("ralsaliocard.social.pinterest") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.pinterest").Parent.Remove();
            }

            if (Tumblr == null && JsonObject.SelectToken("ralsaliocard.social.tumblr") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.tumblr").Parent.Remove();
            }

            if (Vimeo == null && JsonObject.SelectToken("ralsaliocard.social.vimeo") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.vimeo").Parent.Remove();
            }

            if (WeChat == null && JsonObject.SelectToken("ralsaliocard.social.wechat") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.wechat").Parent.Remove();
            }

            if (YouTube == null && JsonObject.SelectToken("ralsaliocard.social.youtube") != null)
            {
                JsonObject.SelectToken("ralsaliocard.social.youtube").Parent.Remove();
            }

            // Runs after the per-key removals, so when it fires every key for these 38 handles has
            // already gone from social. If even one handle is non-null, the social object stays,
            // holding the keys of non-null handles plus any keys these handles don't name.
            // Example: with only Twitter set, social keeps twitter and loses the other 37 keys if
            // present.
            if (Skype1 == null && Skype2 == null && Facebook == null && Twitter == null && Xing == null && Cyworld == null && LinkedIn == null && Aim == null && Icq == null && Msn == null && Gplus == null && FourSquare == null && HeyTell == null && Yahoo == null && GoogleTalk == null && GaduGadu == null && YahooJapan == null && Qq == null && Nateon == null && Hyves == null && Orkut == null && Mixi == null && Qip == null && RediffBol == null && Vkontakte == null && Ebuddy == null && MailRuAgent == null && Ebay == null && Weibo == null && MySpace == null && Flickr == null && Instagram == null && Kakao == null && Pinterest == null && Tumblr == null && Vimeo == null && WeChat == null && YouTube == null && JsonObject.SelectToken("ralsaliocard.social") != null)
            {
                // The token at ralsaliocard.social is the social object, and its Parent is the
                // JProperty named social, so this removes the whole entry from ralsaliocard.
                JsonObject.SelectToken("ralsaliocard.social").Parent.Remove();
            }
        }

        /// <summary>
        /// Removes the ten keys from weibo through youtube from the JSON tree when SchemaVersion is
        /// below 1.2, and leaves the handles on this object untouched. Example: SchemaVersion 1.1
        /// with instagram present removes the instagram property, while 1.2 or higher leaves every
        /// key. The social object itself is kept even if this leaves it empty. Here paths come from
        /// JsonUtil.RalsalioCardPath, whereas FromJson and StripJson spell out the full path.
        /// </summary>
        public void VerifiableJsonVersion(JObject JsonObject, double SchemaVersion)
        {
            // The version test is repeated in each of the ten checks, so a handle added for a
            // later schema needs its own check with its own threshold. A version passed as exactly
            // 1.2 is not below 1.2 and keeps the key.
            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.weibo")) != null)
            {
                // Removing the JProperty drops both the weibo key and its value; the same pattern
                // holds for each check that follows.
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.weibo")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.myspace")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.myspace")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.flickr")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.flickr")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.instagram")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.instagram")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.kakao")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.kakao")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.pinterest")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.pinterest")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.tumblr")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.tumblr")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.vimeo")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.vimeo")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.wechat")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.wechat")).Parent.Remove();
            }

            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.youtube")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("social.youtube")).Parent.Remove();
            }
        }

        protected virtual void FromDocument(Document Document)
        {
            // Unlike the JSON key skype, the Lucene field keeps the property name Skype1.
            Skype1 = Document.Get(cKeyName + ".Skype1");
            Skype2 = Document.Get(cKeyName + ".Skype2");
            Facebook = Document.Get(cKeyName + ".Facebook");
            Twitter = Document.Get(cKeyName + ".Twitter");
            Xing = Document.Get(cKeyName + ".Xing");
            Cyworld = Document.Get(cKeyName + ".Cyworld");
            LinkedIn = Document.Get(cKeyName + ".LinkedIn");
            Aim = Document.Get(cKeyName + ".Aim");
            Icq = Document.Get(cKeyName + ".Icq");
            Msn = Document.Get(cKeyName + ".Msn");
            Gplus = Document.Get(cKeyName + ".Gplus");
            FourSquare = Document.Get(cKeyName + ".FourSquare");
            HeyTell = Document.Get(cKeyName + ".HeyTell");
            Yahoo = Document.Get(cKeyName + ".Yahoo");
            GoogleTalk = Document.Get(cKeyName + ".GoogleTalk");
            GaduGadu = Document.Get(cKeyName + ".GaduGadu");
            YahooJapan = Document.Get(cKeyName + ".YahooJapan");
            Qq = Document.Get(cKeyName + ".Qq");
            Nateon = Document.Get(cKeyName + ".Nateon");
            Hyves = Document.Get(cKeyName + ".Hyves");
            Orkut = Document.Get(cKeyName + ".Orkut");
            Mixi = Document.Get(cKeyName + ".Mixi");
            Qip = Document.Get(cKeyName + ".Qip");
            RediffBol = Document.Get(cKeyName + ".RediffBol");
            Vkontakte = Document.Get(cKeyName + ".Vkontakte");
            Ebuddy = Document.Get(cKeyName + ".Ebuddy");
            MailRuAgent = Document.Get(cKeyName + ".MailRuAgent");
            Ebay = Document.Get(cKeyName + ".Ebay");
            Weibo = Document.Get(cKeyName + ".Weibo");
            MySpace = Document.Get(cKeyName + ".MySpace");
            Flickr = Document.Get(cKeyName + ".Flickr");
            Instagram = Document.Get(cKeyName + ".Instagram");
            Kakao = Document.Get(cKeyName + ".Kakao");
            Pinterest = Document.Get(cKeyName + ".Pinterest");
            Tumblr = Document.Get(cKeyName + ".Tumblr");
            Vimeo = Document.Get(cKeyName + ".Vimeo");
            WeChat = Document.Get(cKeyName + ".WeChat");
            YouTube = Document.Get(cKeyName + ".YouTube");
        }

        /// <summary>
        /// The card JSON's "social" entry, under the keys FromJson reads; the card writers share it.
        /// </summary>
        public object ToJsonObject()
        {
            // Each anonymous property name becomes the serialized key, e.g. skype for Skype1 and
            // linkedin for LinkedIn. Renaming one here without changing FromJson's path breaks
            // reading it back. Null handles remain properties of this object; whether they appear
            // in the output depends on the serializer settings, and StripJson can remove their
            // keys from a tree afterwards.
            return new
            {
                skype = Skype1,
                skype2 = Skype2,
                facebook = Facebook,
                twitter = Twitter,
                xing = Xing,
                cyworld = Cyworld,
                linkedin = LinkedIn,
                aim = Aim,
                icq = Icq,
                msn = Msn,
                gplus = Gplus,
                foursquare = FourSquare,
                heytell = HeyTell,
                yahoo = Yahoo,
                googletalk = GoogleTalk,
                gadugadu = GaduGadu,
                yahoojapan = YahooJapan,
                qq = Qq,
                nateon = Nateon,
                hyves = Hyves,
                orkut = Orkut,
                mixi = Mixi,
                qip = Qip,
                rediffbol = RediffBol,
                vkontakte = Vkontakte,
                ebuddy = Ebuddy,
                mailruagent = MailRuAgent,
                ebay = Ebay,
                weibo = Weibo,
                myspace = MySpace,
                flickr = Flickr,
                instagram = Instagram,
                kakao = Kakao,
                pinterest = Pinterest,
                tumblr = Tumblr,
                vimeo = Vimeo,
                wechat = WeChat,
                youtube = YouTube
            };
        }

        /// <summary>
        /// Adds one stored field for each handle that is neither null nor empty, using the names
        /// FromDocument expects. It only appends to the given Document and removes nothing. Calling
        /// it twice on one Document adds each field twice, and Document.Get in FromDocument then
        /// returns the first.
        /// </summary>
        public virtual void ToDocument(Document Document)
        {
            // An empty string is skipped like null, so no field with an empty value is ever added.
            if (!string.IsNullOrEmpty(Skype1))
            {
                // Field.Store.YES with Field.Index.NO keeps the value retrievable from a found
                // document but puts no terms in the index, so a search query cannot match on a
                // social handle.
                Document.Add(new Field(cKeyName + ".Skype1", Skype1, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Skype2))
            {
                Document.Add(new Field(cKeyName + ".Skype2", Skype2, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Facebook))
            {
                Document.Add(new Field(cKeyName + ".Facebook", Facebook, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Twitter))
            {
                Document.Add(new Field(cKeyName + ".Twitter", Twitter, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Xing))
            {
                Document.Add(new Field(cKeyName + ".Xing", Xing, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Cyworld))
            {
                Document.Add(new Field(cKeyName + ".Cyworld", Cyworld, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(LinkedIn))
            {
                Document.Add(new Field(cKeyName + ".LinkedIn", LinkedIn, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Aim))
            {
                Document.Add(new Field(cKeyName + ".Aim", Aim, Field.Store.YES, Field.Index.NO));
            }
            if (!string.IsNullOrEmpty(Icq))
            {
                Document.Add(new Field(cKeyName + ".Icq", Icq, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Msn))
            {
                Document.Add(new Field(cKeyName + ".Msn", Msn, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Gplus))
            {
                Document.Add(new Field(cKeyName + ".Gplus", Gplus, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(FourSquare))
            {
                Document.Add(new Field(cKeyName + ".FourSquare", FourSquare, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(HeyTell))
            {
                Document.Add(new Field(cKeyName + ".HeyTell", HeyTell, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Yahoo))
            {
                Document.Add(new Field(cKeyName + ".Yahoo", Yahoo, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(GoogleTalk))
            {
                Document.Add(new Field(cKeyName + ".GoogleTalk", GoogleTalk, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(GaduGadu))
            {
                Document.Add(new Field(cKeyName + ".GaduGadu", GaduGadu, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(YahooJapan))
            {
                Document.Add(new Field(cKeyName + ".YahooJapan", YahooJapan, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Qq))
            {
                Document.Add(new Field(cKeyName + ".Qq", Qq, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Nateon))
            {
                Document.Add(new Field(cKeyName + ".Nateon", Nateon, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Hyves))
            {
                Document.Add(new Field(cKeyName + ".Hyves", Hyves, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Orkut))
            {
                Document.Add(new Field(cKeyName + ".Orkut", Orkut, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Mixi))
            {
                Document.Add(new Field(cKeyName + ".Mixi", Mixi, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Qip))
            {
                Document.Add(new Field(cKeyName + ".Qip", Qip, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(RediffBol))
            {
                Document.Add(new Field(cKeyName + ".RediffBol", RediffBol, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Vkontakte))
            {
                Document.Add(new Field(cKeyName + ".Vkontakte", Vkontakte, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Ebuddy))
            {
                Document.Add(new Field(cKeyName + ".Ebuddy", Ebuddy, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(MailRuAgent))
            {
                Document.Add(new Field(cKeyName + ".MailRuAgent", MailRuAgent, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Ebay))
            {
                Document.Add(new Field(cKeyName + ".Ebay", Ebay, Field.Store.YES, Field.Index.NO));
            }

            // The ten handles from Weibo on are written whatever the schema version; only the JSON
            // form has a version rule, in VerifiableJsonVersion.
            if (!string.IsNullOrEmpty(Weibo))
            {
                Document.Add(new Field(cKeyName + ".Weibo", Weibo, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(MySpace))
            {
                Document.Add(new Field(cKeyName + ".MySpace", MySpace, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Flickr))
            {
                Document.Add(new Field(cKeyName + ".Flickr", Flickr, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Instagram))
            {
                Document.Add(new Field(cKeyName + ".Instagram", Instagram, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Kakao))
            {
                Document.Add(new Field(cKeyName + ".Kakao", Kakao, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Pinterest))
            {
                Document.Add(new Field(cKeyName + ".Pinterest", Pinterest, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Tumblr))
            {
                Document.Add(new Field(cKeyName + ".Tumblr", Tumblr, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(Vimeo))
            {
                Document.Add(new Field(cKeyName + ".Vimeo", Vimeo, Field.Store.YES, Field.Index.NO));
            }

            if (!string.IsNullOrEmpty(WeChat))
            {
                Document.Add(new Field(cKeyName + ".WeChat", WeChat, Field.Store.YES, Field.Index.NO));
            }

            // Last handle in the list; a new handle needs its own block here with the same
            // field-name pattern, or FromDocument will always read it as null.
            if (!string.IsNullOrEmpty(YouTube))
            {
                Document.Add(new Field(cKeyName + ".YouTube", YouTube, Field.Store.YES, Field.Index.NO));
            }
        }
    }
}
