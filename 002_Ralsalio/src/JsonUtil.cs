/*
 * Reads card data out of parsed JSON. The deck helpers accept either a deck whose "ralsalio" key
 * holds an array of card objects or a single object carrying "ralsaliocard", and return a list of
 * card objects. Preview decks take the first card of each preview entry. The typed extension
 * readers find a value by a SelectToken path, most of them through JsonEmptyString so that
 * missing, null and empty values fall back to the caller's default, and then parse it. The
 * JsonList overloads append the items of a JSON array to a list the caller owns.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Linq;
using System.Globalization;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralsalio.Card.Items;

namespace Ralsalio
{
    public static class JsonUtil
    {
        /// <summary>
        /// Top-level key of a deck; its value is the array of card objects.
        /// </summary>
        public const string RalsalioToken = "ralsalio";
        /// <summary>
        /// Key whose presence marks an object as a single card; RalsalioCardPath prefixes paths
        /// with it.
        /// </summary>
        public const string RalsalioCardToken = "ralsaliocard";
        /// <summary>
        /// Key of the array of preview entries; each entry holds its own "ralsalio" array.
        /// </summary>
        public const string RalsalioPreviewsToken = "ralsaliopreviews";
        /**
         * 获取 Json 索引牌组
         * @param Json 格式化的 Json 牌组
         * @return 如果是单卡也== 索引（Array，内容是键值对）
         */
        public static IList<JObject> ToJsonDeck (string Json)
        {
            JObject JsonResult = JsonConvert.DeserializeObject<JObject> (Json);
            return ToJsonDeck (JsonResult);
        }
        /**
         * 获取 Json 索引牌组
         * @param Json JObject
         * @return 如果是单卡也 == 索引（Array，内容是键值对）
         */
        public static IList<JObject> ToJsonDeck (JObject JsonObject)
        {
            /** 如果是牌组 */
            if (JsonObject.SelectToken (RalsalioToken) != null) {
                // For a deck, each child of the "ralsalio" value is cast to JObject, so array
                // order and duplicates are kept. The single-card check below is not reached even
                // when "ralsaliocard" is also present.
                return (
                    from CardRow in JsonObject [RalsalioToken].Children ()
                    select (JObject)CardRow // 把 JToken 转换为 JObject
                ).ToList ();
            }

            /**
             * 如果是单卡，就把单卡放到一个数组里头
             */
            List<JObject> result = new List<JObject> ();
            // A lone card is wrapped so callers see the same list shape. An object with neither
            // key yields an empty list, not null.
            if (JsonObject.SelectToken (RalsalioCardToken) != null) {
                result.Add (JsonObject);
            }
            return result;
        }

        public static JObject FirstJsonCard (string Json)
        {
            JObject JsonObject = JsonConvert.DeserializeObject<JObject> (Json);
            return FirstJsonCard (JsonObject);
        }

        public static JObject FirstJsonCard (JObject JsonObject)
        {
            // Returns the first card from ToJsonDeck, or null when that list is empty, for example
            // for an object with neither the deck key nor the card key.
            var deck = ToJsonDeck (JsonObject);
            foreach (JObject card in deck) {
                return card;
            }
            return null;
        }

        /**
         * 获取预览牌组
         * @param Json 格式化的 Json 牌组
         * @return 如果不是的话，返回一个空列表
         */
        public static IList<JObject> ToPreviewDeck (string Json)
        {
            JObject JsonResult = JsonConvert.DeserializeObject<JObject> (Json);
            return ToPreviewDeck (JsonResult);
        }

        public static IList<JObject> ToPreviewDeck (JObject JsonObject)
        {
            List<JObject> Result = new List<JObject> ();
            // Only an array under "ralsaliopreviews" counts; a missing key or any other type
            // yields an empty list.
            var Previews = JsonObject.SelectToken (RalsalioPreviewsToken);
            if (Previews != null && Previews.Type == JTokenType.Array) {
                foreach (var Preview in Previews.Children ()) {
                    var Ralsalio = Preview.SelectToken (RalsalioToken);
                    // Each preview contributes at most its first card, and only when its
                    // "ralsalio" value is a non-empty array that starts with an object. Other
                    // entries are skipped, so the result can be shorter than the preview array.
                    if (Ralsalio != null && Ralsalio.Type == JTokenType.Array && (Ralsalio as JArray).Count > 0 && Ralsalio [0].Type == JTokenType.Object) {
                        Result.Add (Ralsalio [0] as JObject);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Builds a path under the card key, e.g. "title" becomes "ralsaliocard.title".
        /// </summary>
        public static string RalsalioCardPath (string Path)
        {
            return string.Format ("{0}.{1}", RalsalioCardToken, Path);
        }

        /// <summary>
        /// Works like JsonString with no default, except that an empty string also comes back as
        /// null.
        /// </summary>
        public static string JsonEmptyString (this JToken JsonToken, string Selector)
        {
            return JsonString (JsonToken, Selector, null, true);
        }

        public static string JsonEmptyString (this JToken JsonToken, string Selector, string DefaultValue)
        {
            return JsonString (JsonToken, Selector, DefaultValue, true);
        }

        public static string JsonString (this JToken JsonToken, string Selector)
        {
            return JsonString (JsonToken, Selector, null);
        }

        public static string JsonString (this JToken JsonToken, string Selector, string DefaultValue, bool EmptyToNull = false)
        {
            // The default is returned only when the path finds nothing. A key present with JSON
            // null gives null, and with EmptyToNull an empty string gives null too. For {"a":""},
            // JsonString(t,"a","x") returns "" while JsonEmptyString(t,"a","x") returns null.
            JToken Part = JsonToken.SelectToken (Selector);
            // 与 Json 空字符串处理
            if (Part != null) {
                string Result = Part.Value<string> ();
                return (EmptyToNull && string.IsNullOrEmpty (Result)) || (Result == null) ? null : Result;
            }
            // 返回默认值
            return DefaultValue;
        }

        public static SecureString JsonSecureString (this JToken JsonToken, string Selector, SecureString DefaultValue)
        {
            JToken Part = JsonToken.SelectToken (Selector);
            // 与 Json 空字符串处理
            if (Part != null) {
                string Result = Part.Value<string> ();
                // Empty or null text gives null whatever the default is; only a missing path
                // returns DefaultValue.
                return (string.IsNullOrEmpty (Result)) ? null : Util.ToSecureString (Result);
            }
            // 返回默认值
            return DefaultValue;
        }

        public static SecureString JsonSecureAndProtectString (this JToken JsonToken, string Selector, SecureString DefaultValue)
        {
            JToken Part = JsonToken.SelectToken (Selector);
            // 与 Json 空字符串处理
            if (Part != null) {
                string Result = Part.Value<string> ();
                // A present value goes through Util.Protect before it is returned. A present but
                // empty value gives null rather than the protected default.
                SecureString Password = (string.IsNullOrEmpty (Result)) ? null : Util.ToSecureString (Result);
                if (Password != null) {
                    return Util.Protect (Password);
                }
                // 返回默认值
                return null;
            }
            // 返回默认值
            if (DefaultValue != null) {
                // A missing path also sends DefaultValue through Util.Protect, so both branches
                // return a value that went through the same step.
                return Util.Protect (DefaultValue);
            }
            return null;
        }

        public static bool? JsonBoolean (this JToken JsonToken, string Selector)
        {
            return JsonBoolean (JsonToken, Selector, null);
        }

        public static bool? JsonBoolean (this JToken JsonToken, string Selector, bool? DefaultValue)
        {
            // Missing, null and empty values arrive here as null, which neither matches a case nor
            // parses, so they return DefaultValue.
            string Result = JsonEmptyString (JsonToken, Selector);
            bool B;
            switch (Result) {
            // The numeric flags "1" and "0" are checked before the usual text forms.
            case "1":
                return true;
            case "0":
                return false;
            }
            // bool.TryParse ignores case and surrounding whitespace, so "true", "TRUE" and " False
            // " all parse, and a JSON boolean read as text becomes "True" or "False". Anything
            // else, such as "yes" or "2", falls back to DefaultValue.
            if (bool.TryParse (Result, out B)) {
                return B;
            }
            return DefaultValue;
        }

        public static int? JsonInt (this JToken JsonToken, string Selector)
        {
            return JsonInt (JsonToken, Selector, null);
        }

        public static int? JsonInt (this JToken JsonToken, string Selector, int? DefaultValue)
        {
            string Result = JsonEmptyString (JsonToken, Selector);
            int I;
            // int.TryParse uses the current culture with integer style, so "42" parses, but "4.5"
            // or a value beyond the Int32 range returns DefaultValue.
            if (int.TryParse (Result, out I)) {
                return I;
            }
            return DefaultValue;
        }

        public static double? JsonDouble (this JToken JsonToken, string Selector, double? DefaultValue)
        {
            string Result = JsonEmptyString (JsonToken, Selector);
            double I;
            // Uses the invariant culture with thousands separators allowed: "1,234.5" gives 1234.5
            // and "1e3" gives 1000, whatever the machine's culture.
            if (double.TryParse (Result, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out I)) {
                return I;
            }
            return DefaultValue;
        }

        public static Enum JsonEnumInt (this JToken JsonToken, string Selector, Type EnumType, Enum DefaultValue = null)
        {
            string Result = JsonEmptyString (JsonToken, Selector);
            int I;
            if (int.TryParse (Result, out I)) {
                // Enum.ToObject does not check that the number names a defined member, so 99 comes
                // back as an enum value even when no member has it.
                return Enum.ToObject (EnumType, I) as Enum;
            }
            return DefaultValue;
        }

        public static Enum JsonEnumString (this JToken JsonToken, string Selector, Type EnumType, Enum DefaultValue = null)
        {
            string Result = JsonEmptyString (JsonToken, Selector);
            if (!string.IsNullOrWhiteSpace (Result)) {
                // The parse ignores case but throws ArgumentException for a name the enum lacks.
                // Only missing, empty or whitespace values fall back to DefaultValue.
                return Enum.Parse (EnumType, Result, true) as Enum;
            }
            return DefaultValue;
        }

        public static DateTime? JsonDateTime (this JToken JsonToken, string Selector)
        {
            return JsonDateTime (JsonToken, Selector, null);
        }

        /// <summary>
        /// A value the JSON parser already read as a date is taken as it is; turning it into text
        /// first would drop its fraction and offset and depend on the culture.
        /// </summary>
        public static DateTime? JsonDateTime (this JToken JsonToken, string Selector, DateTime? DefaultValue)
        {
            JToken Date = JsonToken.SelectToken (Selector);
            if (Date != null && Date.Type == JTokenType.Date) {
                return Date.Value<DateTime> ();
            }
            // Otherwise the text is parsed with the current culture, so the same string can yield
            // different dates under other settings. Text that does not parse returns DefaultValue.
            string Result = JsonEmptyString (JsonToken, Selector);
            DateTime I;
            if (DateTime.TryParse (Result, out I)) {
                return I;
            }
            return DefaultValue;
        }

        public static void JsonList (this JToken JsonToken, IList<string> List, string Selector)
        {
            JToken JsonList = JsonToken.SelectToken (Selector);
            // A missing path leaves the list untouched. Items that are found are appended after
            // whatever the list already holds; nothing is replaced.
            if (JsonList == null) {
                return;
            }

            IEnumerable<JToken> Enum =
                from Item in JsonList.Children ()
                select Item;
            foreach (JToken Item in Enum) {
                /**
                 * 这个 JList 是个数组，这里用 foreach
                 * 取出 Dynamic 类型，toString() 取出了字符串
                 */
                List.Add (Item.Value<string> ());
            }
        }

        public static void JsonList (this JToken JsonToken, IList<History> List, string Selector, string FieldName)
        {
            JToken JsonList = JsonToken.SelectToken (Selector);
            if (JsonList == null) {
                return;
            }

            // Each item's Description comes from the key named by FieldName, while "from" and "to"
            // are fixed key names. Unlike the CardImage overload there are no defaults, so every
            // item is expected to carry all three keys.
            var Enum = from Item in JsonList.Children ()
            select new {
                Description = Item.SelectToken (FieldName).Value<string> (),
                From = Item.SelectToken ("from").Value<string> (),
                To = Item.SelectToken ("to").Value<string> ()
            };
            foreach (var Item in Enum) {
                List.Add (new History (Item.Description, Item.From, Item.To));
            }
        }

        public static void JsonList (this JToken JsonToken, IList<CardImage> List, string Selector)
        {
            JToken JsonList = JsonToken.SelectToken (Selector);
            if (JsonList == null) {
                return;
            }

            // The "title" text is split at its first newline: "Red cup\nHolds 300 ml" gives Title
            // "Red cup" and Description "Holds 300 ml". With no newline, the whole text becomes
            // the Title and Description is "". ToArray materializes the query so the indexed loop
            // below runs over a fixed array.
            var Enum = (
                from Item in JsonList.Children ()
                select new {
                    // Missing keys become "" (or 0 for "type") instead of stopping the read.
                    Source = Item.SelectToken ("image") == null ? "" : Item.SelectToken ("image").Value<string> (),
                    Related = Item.SelectToken ("shortcode") == null ? "" : Item.SelectToken ("shortcode").Value<string> (),
                    Ad = Item.SelectToken ("ad_shortcode") == null ? "" : Item.SelectToken ("ad_shortcode").Value<string> (),
                    //当标题是换行时，后面是文字。
                    Title = Item.SelectToken ("title") == null ? "" : Item.SelectToken ("title").Value<string> ().Contains ("\n") ? Item.SelectToken ("title").Value<string> ().Substring (0, Item.SelectToken ("title").Value<string> ().IndexOf ("\n")) : Item.SelectToken ("title").Value<string> (),
                    Description = Item.SelectToken ("title") == null || !Item.SelectToken ("title").Value<string> ().Contains ("\n") ? "" : Item.SelectToken ("title").Value<string> ().Substring (Item.SelectToken ("title").Value<string> ().IndexOf ("\n") + 1, Item.SelectToken ("title").Value<string> ().Length - Item.SelectToken ("title").Value<string> ().IndexOf ("\n") - 1),
                    ProductLink = Item.SelectToken ("product_link") == null ? "" : Item.SelectToken ("product_link").Value<string> (),
                    Orientation = Item.SelectToken ("type") == null ? 0 : Item.SelectToken ("type").Value<int> (),
                    Checksum = Item.SelectToken ("checksum") == null ? "" : Item.SelectToken ("checksum").Value<string> ()
                }).ToArray ();
            for (int I = 0; I < Enum.Count (); I++) {
                // The numeric "type" value is cast straight to Orientation, with no check that the
                // value is a defined member.
                List.Add (new CardImage (Enum [I].Source, Enum [I].Related, Enum [I].Ad, Enum [I].Title, Enum [I].Description, Enum [I].ProductLink, (Orientation)Enum [I].Orientation, Enum [I].Checksum));
            }
        }
    }
}
