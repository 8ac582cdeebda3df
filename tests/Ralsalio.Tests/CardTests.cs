/*
 * Tests read card JSON with CardUtil, write it back with ToJsonDeck or ToJson, and check the
 * result in two steps: AssertContains confirms every original leaf value reappears at its path,
 * then a second read and write must give identical text. The stub tests parse the public stub's
 * JSON from after its leading comment and the internal stub directly. GenerateStubs is fed from
 * Env.CardsIndexFolder. The image-quality theories pin the int or name form to the schema version,
 * once under a de-DE culture that is restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ralsalio.Card;
using Ralsalio.Web;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The card model: decks read into cards and written back, stubs, and the rules the JSON
    /// readers and writers rest on.
    /// </summary>
    public class CardTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so TestEnv.Init runs before every test in this
        /// class.
        /// </summary>
        public CardTests()
        {
            TestEnv.Init();
        }

        internal const string WelcomeDeckResource = "Resources/Welcome to Ralsalio/Ralsalio.astr";

        /// <summary>Every value of Original is found, at the same path, in Written.</summary>
        internal static void AssertContains(JToken Original, JToken Written)
        {
            // "$..*" yields every descendant token, but only JValue leaves are compared, so
            // Written may carry extra fields and an empty object or array in Original checks
            // nothing.
            foreach (JValue Leaf in Original.SelectTokens("$..*").OfType<JValue>())
            {
                JToken Found = Written.SelectToken(Leaf.Path);
                Assert.True(Found != null, "missing " + Leaf.Path);
                // Both sides are compared as invariant-culture strings, so a value written with
                // another JSON type still passes: a string "3" in Original matches a number 3 in
                // Written. If Written holds an object or array at that path, the cast to JValue
                // throws and the test fails.
                Assert.True(Convert.ToString(Leaf.Value, System.Globalization.CultureInfo.InvariantCulture) == Convert.ToString(((JValue)Found).Value, System.Globalization.CultureInfo.InvariantCulture),
                    string.Format("{0}: {1} != {2}", Leaf.Path, Leaf, Found));
            }
        }

        [Fact]
        public void WelcomeDeck_ReadAndWrittenBack_GivesTheSameCard()
        {
            string Deck = WpfUtil.ReadResource(WelcomeDeckResource);

            var Cards = CardUtil.CardsFromString(Deck);

            // Assert.Single fails unless the deck yields exactly one card, and IsType requires
            // exactly Business, not a derived type.
            var Card = Assert.IsType<Business>(Assert.Single(Cards));
            Assert.Equal("WELCOME", Card.ShortCode);
            Assert.Equal(1, Card.CardVersion);
            Assert.Equal("Ralsalio", Card.CompanyName);
            Assert.Equal("Welcome to Ralsalio", Card.Star.FriendlyName);
            Assert.Equal(ImageQuality.M, Card.ImageQuality);
            Assert.Equal("Welcome to Ralsalio/Image-0", Card.Images[0].Source);
            Assert.Equal("Welcome to Ralsalio/Image-qr-plain", Card.QrCode.Plain.Source);

            string Written = Card.ToJsonDeck();

            JObject Original = JObject.Parse(Deck);
            AssertContains(Original, JObject.Parse(Written));

            // The second round trip must reproduce Written character for character. This is
            // stricter than AssertContains, which tolerates added or retyped values.
            var Again = CardUtil.FirstCardFromString(Written);
            Assert.IsType<Business>(Again);
            Assert.Equal(Written, Again.ToJsonDeck());
            // An empty path is expected to give null rather than throw.
            Assert.Null(CardUtil.FirstCardFromFile(""));
        }

        [Fact]
        public void Stubs_PublicCarriesTheCardUrl_InternalIsTheStubObject()
        {
            var Card = CardUtil.FirstCardFromString(WpfUtil.ReadResource(WelcomeDeckResource));

            string Public = Card.ToStub(StubFormat.Public);
            string Internal = Card.ToStub(StubFormat.Internal);

            // The public stub opens with a comment that must hold Env.UrlCard followed by the
            // short code.
            Assert.StartsWith("/*", Public);
            Assert.Contains(Env.UrlCard + "WELCOME", Public);
            var FromPublic = CardUtil.FirstCardFromString(Public.Substring(Public.IndexOf("*/") + 2));
            var FromInternal = Base.JsonToCard(Internal);
            foreach (var Stub in new[] { FromPublic, FromInternal })
            {
                // Both stub forms must be flagged as stubs and keep the short code, type, star id
                // and exactly one original image.
                Assert.True(Stub.Audit.IsStub);
                Assert.Equal("WELCOME", Stub.ShortCode);
                Assert.Equal(CardType.Business, Stub.CardType);
                Assert.Equal("1", Stub.Star.StarId);
                Assert.Equal("Welcome to Ralsalio/Image-0", Assert.Single(Stub.OriginalImages).Source);
            }
        }

        // Job: GenerateStubs writes a public stub file of the latest indexed version of each short code it finds.
        [Fact]
        public void GenerateStubs_WritesAPublicStubOfTheLatestIndexedCard()
        {
            using (var Index = new CardsIndex())
            {
                Index.Open(Env.CardsIndexFolder);
                Index.BeginTransaction();
                // Two versions of GS01 go into the shared index, and only version 2 is marked
                // IsLatest.
                Index.Add(IndexTests.CardJson("GS01", 1, 2, "Stub Makers"), null, null, new Audit { IsLatest = false });
                Index.Add(IndexTests.CardJson("GS01", 2, 2, "Stub Makers"), null, null, new Audit { IsLatest = true });
                Index.CommitTransaction();
            }
            string Root = TestEnv.NewFolder("stubs");
            var Written = new List<string>();

            // "NONE" has no indexed card, so the callback is expected only for GS01, and only for
            // its latest version (GS01-2).
            CardUtil.GenerateStubs(new[] { "GS01", "NONE" }, Root, (Card, File) => Written.Add(Card.CardId));

            Assert.Equal(new[] { "GS01-2" }, Written);
            // Single fails if Root holds no file or more than one, so exactly one stub file must
            // be written.
            string Stub = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(Root).Single());
            Assert.Contains(Env.UrlCard + "GS01", Stub);
            var Read = CardUtil.FirstCardFromString(Stub.Substring(Stub.IndexOf("*/") + 2));
            Assert.True(Read.Audit.IsStub);
            Assert.Equal(2, Read.CardVersion);
        }

        /// <summary>
        /// The deck uses type 7 and mixes strings with numbers ("cardversion":"3",
        /// "sale_type":"1"). The JSON keys differ from the model's names: carport maps to
        /// Rooms.Carports, and the short codes of business_details and agent end up in Related.
        /// </summary>
        internal const string RealEstateDeck = @"{""ralsalio"":[{""ralsaliocard"":{
            ""schemaversion"":""1.4"",""cardversion"":""3"",""type"":7,""shortcode"":""HOUSE1"",""cardnum"":""HOUSE1"",""cardid"":""HOUSE1-3"",
            ""star"":{""id"":""HOUSE1"",""star_id"":""2""},
            ""address"":{""address"":{""address_1"":""1 Main St"",""city"":""Springfield""}},
            ""property"":{""property_type"":""House"",""built"":1990,""sale_type"":""1""},
            ""rooms"":{""bedrooms"":3,""carport"":1,""study"":true},
            ""price"":{""currency"":""AUD"",""sale"":{""price"":500000}},
            ""features"":{""separate_dining_area"":true,""green_water_fixtures"":false},
            ""close_to"":{""shopping_mall"":true},
            ""business_details"":{""shortcode"":""AGENCY1"",""title"":""Best Homes""},
            ""agent"":{""shortcode"":""AGENT1"",""first_name"":""Ann""}}}]}";

        [Fact]
        public void RealEstateDeck_ReadAndWrittenBack_KeepsItsOwnFields()
        {
            var Card = Assert.IsType<RealEstate>(CardUtil.FirstCardFromString(RealEstateDeck));
            Assert.Equal("House", Card.Property.Type);
            Assert.Equal(SaleType.Sale, Card.Property.SaleType);
            Assert.Equal(1, Card.Rooms.Carports);
            Assert.Equal(500000, Card.Price.Sale.Price);
            // Related must list the agency's code before the agent's.
            Assert.Equal(new[] { "AGENCY1", "AGENT1" }, Card.Related);

            string Written = Card.ToJsonDeck();

            AssertContains(JObject.Parse(RealEstateDeck), JObject.Parse(Written));
            var Again = Assert.IsType<RealEstate>(CardUtil.FirstCardFromString(Written));
            Assert.Equal(Written, Again.ToJsonDeck());
            Assert.Equal("1 Main St", Again.Address.Address1);
            Assert.True(Again.Features.SeparateDiningArea);
            Assert.False(Again.Features.GreenWaterFixtures);
            Assert.True(Again.CloseTo.ShoppingMall);
            Assert.Equal("Ann", Again.Agent.FirstName);
        }

        /// <summary>Each card type has its own reader and writer; a small card of each survives the round trip.</summary>
        [Theory]
        [InlineData(1, typeof(Listing), @"""name"":{""company_name"":""Shop""},""slogan"":""Open late"",""tax_id"":""T1""")]
        [InlineData(11, typeof(Listing), @"""name"":{""company_name"":""Shop division""}")]
        [InlineData(3, typeof(Personal), @"""name"":{""contact_name"":{""firstname"":""Jo"",""lastname"":""Bloggs""}},""personals"":{""gender"":""f""}")]
        [InlineData(4, typeof(Info), @"""name"":{""name"":""Bike"",""title"":""For sale""},""price"":""100"",""pricetype"":""amount""")]
        public void CardOfEachType_ReadAndWrittenBack_GivesTheSameCard(int Type, Type Class, string Fields)
        {
            // For Type 4 this builds shortcode "CODE4", cardid "CODE4-2" and star id "CODE4", then
            // appends Fields before the closing braces. Types 1 and 11 are both expected to read
            // as Listing.
            string Deck = @"{""ralsalio"":[{""ralsaliocard"":{""schemaversion"":""1.4"",""cardversion"":""2"",""type"":" + Type +
                @",""shortcode"":""CODE" + Type + @""",""cardid"":""CODE" + Type + @"-2"",""star"":{""id"":""CODE" + Type + @""",""star_id"":""1""}," + Fields + "}}]}";

            var Card = CardUtil.FirstCardFromString(Deck);
            Assert.IsType(Class, Card);

            string Written = Card.ToJsonDeck();

            AssertContains(JObject.Parse(Deck), JObject.Parse(Written));
            Assert.Equal(Written, CardUtil.FirstCardFromString(Written).ToJsonDeck());
        }

        /// <summary>
        /// Image quality is an int in cards below schema 1.4 (0 = XS, 1 = L, 2 = M) and a lower-case name
        /// from 1.4; each form is read and written back in its own form.
        /// </summary>
        [Theory]
        [InlineData("1.3", "0", ImageQuality.XS, 0)]
        [InlineData("1.3", "1", ImageQuality.L, 1)]
        [InlineData("1.3", "2", ImageQuality.M, 2)]
        [InlineData("1.4", "\"sm\"", ImageQuality.SM, "sm")]
        [InlineData("1.4", "\"XL\"", ImageQuality.XL, "xl")]
        public void ImageQuality_IntBelowSchema14_NameFrom14(string Schema, string Json, ImageQuality Expected, object Written)
        {
            // This deck is a bare ralsaliocard object with no surrounding "ralsalio" array, and
            // FirstCardFromString must still read it.
            string Deck = @"{""ralsaliocard"":{""schemaversion"":""" + Schema + @""",""cardversion"":""1"",""type"":2,""shortcode"":""IQ"",""cardid"":""IQ-1"",""image_quality"":" + Json + "}}";

            var Card = CardUtil.FirstCardFromString(Deck);

            Assert.Equal(Expected, Card.ImageQuality);
            // ToJson writes a single card, so the value sits at ralsaliocard.image_quality rather
            // than inside a deck array.
            JToken Out = JObject.Parse(Card.ToJson()).SelectToken("ralsaliocard.image_quality");
            Assert.Equal(Written.ToString(), Out.ToString());
            // Int expectations (0, 1, 2) require an Integer token and name expectations a String
            // token. This is why the input "XL" must come back lower-case as "xl".
            Assert.Equal(Written is int ? JTokenType.Integer : JTokenType.String, Out.Type);
        }

        /// <summary>
        /// The schema version reads the same whatever the machine's culture: where the decimal separator is a comma, every
        /// card type still writes a schema 1.3 card's image quality as an int.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(7)]
        public void ImageQuality_SchemaVersionReadTheSameUnderACommaDecimalCulture(int Type)
        {
            var Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // In de-DE the comma is the decimal separator and the period groups digits, so a
            // culture-dependent parse of "1.3" would not give 1.3.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var Card = CardUtil.FirstCardFromString(@"{""ralsaliocard"":{""schemaversion"":""1.3"",""cardversion"":""1"",""type"":" + Type + @",""shortcode"":""IQ"",""cardid"":""IQ-1"",""image_quality"":2}}");

                // The schema 1.3 card must still write image quality as an integer, which shows
                // the version was read as 1.3.
                Assert.Equal(JTokenType.Integer, JObject.Parse(Card.ToJson()).SelectToken("ralsaliocard.image_quality").Type);
            }
            finally
            {
                // Restored in finally so an assertion failure does not leave de-DE on the thread
                // for later tests.
                System.Threading.Thread.CurrentThread.CurrentCulture = Culture;
            }
        }
    }
}
