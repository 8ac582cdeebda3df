/*
 * Converts card JSON from files, strings or database rows into card objects, and writes public
 * stubs of cards to a folder so they can be attached to an email. Text is parsed into a JObject,
 * split into entries by JsonUtil.ToJsonDeck, and each entry is turned into a card by
 * Card.Base.JsonToCard. CheckWelcomeCard installs the card built into the app's resources: it
 * copies that card's images, then runs the add-card workflow steps in a fixed order between Arm
 * and Disarm. Both EmailStubs paths create stub files under Root, attach them to one mail popup,
 * and delete the files in a finally block.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Ralsalio.Actions;
using Ralsalio.Card;
using Ralsalio.Sql;
using NLog;
using Newtonsoft.Json.Linq;
using SendFileTo;

#endregion

namespace Ralsalio {
    public static class CardUtil {
        /// <summary>
        /// An empty path returns null, while a file with no entries returns an empty list. Every
        /// JsonToCard result is added, null included; CardsFromString drops nulls instead.
        /// </summary>
        public static IList<Card.Base> CardsFromFile(string Path) {
            if (Path == "") {
                return null;
            }
            var output = new List<Card.Base>();
            // The `as` cast gives null when the top-level JSON value is not an object.
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject(Util.FileContents(Path)) as JObject;
            var deck = JsonUtil.ToJsonDeck(data);
            foreach (var card in deck) {
                output.Add(Card.Base.JsonToCard(card));
            }
            return output;
        }

        public static Card.Base FirstCardFromFile(string Path) {
            var cards = CardsFromFile(Path);
            // Null covers both the empty-path case and a file with no entries. The first element
            // is not checked, so it can itself be null.
            if (cards != null && cards.Count > 0) {
                return cards[0];
            }
            return null;
        }

        /// <summary>
        /// Looks up the card's stored JSON in two steps. Preview cards are looked up by short code
        /// and card version, other cards by short code and card id. If that gives no row, the
        /// method falls back to the card table's CardJson column. It returns null when neither
        /// lookup finds a row.
        /// </summary>
        public static string JsonFromDatabase(Card.Base Base, RalsalioDatabase Database) {
            if (Base == null) {
                throw new ArgumentNullException("Base");
            }
            if (Database == null) {
                throw new ArgumentNullException("Database");
            }
            string json = null;
            Adapter reader = null;
            try {
                reader = (Base.Audit.IsPreview) ? Database.Preview(Base.ShortCode, Base.CardVersion) : Database.Download(Base.ShortCode, Base.CardId);
                if ((reader.Reader != null) && reader.Reader.Read()) {
                    // A database NULL in this column gives an empty string through
                    // DBNull.ToString, not null, so the fallback lookup is then skipped.
                    json = reader.Reader["Json"].ToString();
                }
                reader.Close();
                reader.Dispose();
                // Setting the reader to null after closing it keeps the finally block from closing
                // the same adapter a second time when the fallback is not taken.
                reader = null;
                if (json == null) {
                    reader = Database.Card(Base.ShortCode, Base.CardId);
                    if ((reader.Reader != null) && reader.Reader.Read()) {
                        json = reader.Reader["CardJson"].ToString();
                    }
                }
            } finally {
                if (reader != null) {
                    reader.Close();
                    reader.Dispose();
                }
            }
            return json;
        }

        /// <summary>
        /// Entries that JsonToCard turns into null are skipped, so the list holds only real cards
        /// and may be empty.
        /// </summary>
        public static IList<Card.Base> CardsFromString(string Json) {
            var output = new List<Card.Base>();
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject(Json) as JObject;
            IList<JObject> deck = JsonUtil.ToJsonDeck(data);
            Card.Base card = null;
            foreach (JObject entry in deck) {
                card = Card.Base.JsonToCard(entry);
                if (card != null) {
                    output.Add(card);
                }
            }
            return output;
        }

        /// <summary>
        /// Stops at the first entry that gives a non-null card instead of building the whole list.
        /// It returns null when every entry fails or the deck is empty.
        /// </summary>
        public static Card.Base FirstCardFromString(string Json) {
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject(Json) as JObject;
            IList<JObject> deck = JsonUtil.ToJsonDeck(data);
            Card.Base card = null;
            foreach (JObject entry in deck) {
                card = Card.Base.JsonToCard(entry);
                if (card != null) {
                    return card;
                }
            }
            return null;
        }

        /// <summary>
        /// Null and empty short codes throw different exceptions. Only the first preview row is
        /// read, and the using block disposes the adapter on every early return.
        /// </summary>
        public static Card.Base LoadPreview(string ShortCode, RalsalioDatabase Database) {
            if (ShortCode == null) {
                throw new ArgumentNullException("ShortCode");
            }
            if (string.IsNullOrEmpty(ShortCode)) {
                throw new ArgumentException("ShortCode cannot be an empty string");
            }
            if (Database == null) {
                throw new ArgumentNullException("Database");
            }
            Card.Base card = null;
            using (var previews = Database.Previews(ShortCode)) {
                if ((previews.Reader == null) || !previews.Reader.Read()) {
                    return null;
                }
                if (previews.Reader["Json"] == null) {
                    return null;
                }
                card = FirstCardFromString(SqlUtil.FieldString(previews.Reader["Json"]));
                if (card == null) {
                    return null;
                }
                // IsPreview is set before the stub check, so a caller only ever gets back a
                // preview card that is not a stub.
                card.Audit.IsPreview = true;
                if (card.Audit.IsStub) {
                    return null;
                }
            }
            return card;
        }

        /// <summary>
        /// Nothing happens when the resource JSON yields no card. Disarm runs in the finally block
        /// on every path, including the early return when the installed version is already current.
        /// </summary>
        public static void CheckWelcomeCard() {
            var welcomeJson = WpfUtil.ReadResource("Resources/Welcome to Ralsalio/Ralsalio.astr");
            var card = FirstCardFromString(welcomeJson);
            if (card != null) {
                var cardWorkflow = new AddCardWorkflow(card.ShortCode, card.CardId);
                try {
                    cardWorkflow.Arm();
                    if ((cardWorkflow.CurrentVersion >= card.CardVersion) && (cardWorkflow.CurrentVersion != null)) {
                        return;
                    }
                    // Image resources are named by position in the card's image list. Image 0 is
                    // read from Image-0, and so on. Images without a Source are skipped but still
                    // use up their index.
                    for (int i = 0; i < card.Images.Count; i++) {
                        var image = card.Images[i];
                        if (image.Source != null) {
                            var imageStream = WpfUtil.ResourceStream($"Resources/Welcome to Ralsalio/Image-{i.ToString()}");
                            if (imageStream != null) {
                                // The buffer is sized to the whole stream, which is then read in a
                                // single Read call.
                                var mapBytes = new byte[imageStream.Length];
                                imageStream.Read(mapBytes, 0, (int)imageStream.Length);
                                Env.MakeFolderExist(image.ImageFolder(Env.ImagesFolder));
                                image.Save(Env.ImagesFolder, mapBytes, true, true);
                            }
                        }
                    }
                    // The normal, plain and mini QR images each have their own resource name. Each
                    // is saved only when the card gives it a non-empty Source.
                    if ((card.QrCode.Normal != null) && !string.IsNullOrEmpty(card.QrCode.Normal.Source)) {
                        var qrImage = WpfUtil.ResourceStream("Resources/Welcome to Ralsalio/Image-qr");
                        if (qrImage != null) {
                            var mapBytes = new byte[qrImage.Length];
                            qrImage.Read(mapBytes, 0, (int)qrImage.Length);
                            Env.MakeFolderExist(card.QrCode.Normal.ImageFolder(Env.ImagesFolder));
                            card.QrCode.Normal.Save(Env.ImagesFolder, mapBytes, true, false);
                        }
                    }
                    if ((card.QrCode.Plain != null) && !string.IsNullOrEmpty(card.QrCode.Plain.Source)) {
                        var qrImage = WpfUtil.ResourceStream("Resources/Welcome to Ralsalio/Image-qr-plain");
                        if (qrImage != null) {
                            var mapBytes = new byte[qrImage.Length];
                            qrImage.Read(mapBytes, 0, (int)qrImage.Length);
                            Env.MakeFolderExist(card.QrCode.Plain.ImageFolder(Env.ImagesFolder));
                            card.QrCode.Plain.Save(Env.ImagesFolder, mapBytes, true, false);
                        }
                    }
                    if ((card.QrCode.Mini != null) && !string.IsNullOrEmpty(card.QrCode.Mini.Source)) {
                        var qrImage = WpfUtil.ResourceStream("Resources/Welcome to Ralsalio/Image-qr-mini");
                        if (qrImage != null) {
                            var mapBytes = new byte[qrImage.Length];
                            qrImage.Read(mapBytes, 0, (int)qrImage.Length);
                            Env.MakeFolderExist(card.QrCode.Mini.ImageFolder(Env.ImagesFolder));
                            card.QrCode.Mini.Save(Env.ImagesFolder, mapBytes, true, false);
                        }
                    }
                    // These workflow steps run in this order, and only after all image files have
                    // been written.
                    cardWorkflow.GenerateDownload(welcomeJson);
                    cardWorkflow.Scan();
                    cardWorkflow.DeletePreviewImages();
                    cardWorkflow.Catalogue();
                    cardWorkflow.Index();
                } finally {
                    cardWorkflow.Disarm();
                }
            }
        }

        /// <summary>
        /// For each short code the most recent card in the index is written as a public stub to
        /// Root\Filename, replacing any existing file. The callback then receives the card and the
        /// file path. Short codes with no indexed card are skipped and produce no callback.
        /// </summary>
        public static void GenerateStubs(IList<string> ShortCodes, string Root, Action<Card.Base, string> Action) {
            using (var cardsIndex = new CardsIndex()) {
                cardsIndex.Open(Env.CardsIndexFolder);
                foreach (string sc in ShortCodes) {
                    var record = cardsIndex.RecentCard(sc);
                    if (record != null) {
                        string cardFile = $"{Root}\\{record.Filename}";
                        File.WriteAllText(cardFile, record.ToStub(StubFormat.Public));
                        Action(record, cardFile);
                    }
                }
                cardsIndex.Close();
            }
        }

        /// <summary>
        /// Wraps the single short code in a one-element list and uses the list overload.
        /// </summary>
        public static bool EmailStubs(string ShortCode, string Root) {
            return EmailStubs(new List<string> { ShortCode }, Root);
        }

        /// <summary>
        /// Returns true whenever no exception escapes. Stub files recorded by the callback are
        /// deleted in the finally block, even when building or showing the mail fails.
        /// </summary>
        public static bool EmailStubs(IList<string> ShortCodes, string Root) {
            IList<string> cardFiles = new List<string>();
            IList<string> cardNames = new List<string>();
            IList<string> cardUrls = new List<string>();
            try {
                var mapi = new MAPI();
                Action<Card.Base, string> AddAndLogCard = (Card, File) => {
                    mapi.AddAttachment(File);
                    cardFiles.Add(File);
                    cardNames.Add(Card.Filename);
                    cardUrls.Add(Card.RalsalioUrl);
                };
                GenerateStubs(ShortCodes, Root, AddAndLogCard);
                // Two cards named a and b give "Fw: {product} Cards - a, b". With no cards found,
                // the singular wording is used and the name list is empty.
                var subject = $"Fw: {Product.Ralsalio} {((cardNames.Count > 1) ? "Cards" : "Card")} - {string.Join(", ", cardNames.ToArray())}";
                var message = string.Join(" ",
                    "An {0} Card is attached to this email. To view the attachment you will need the FREE {1}",
                    "software available from ralsalio.com. If you do not have {1} software installed, you can copy and",
                    "paste the link below into your favourite web browser to view the online version of the attached {1} Card.");
                // The plural text is chosen only for more than one URL, so zero or one card keeps
                // the singular text.
                if (cardUrls.Count > 1) {
                    message = string.Join(" ",
                        "{0} Cards are attached to this email. To view the attachments you will need the FREE {1}",
                        "software available from ralsalio.com. If you do not have {1} software installed, you can copy and ",
                        "paste the links below into your favourite web browser to view the online versions of the attached {1} Cards.");
                }
                foreach (string cardUrl in cardUrls) {
                    // Each URL is added after a blank line and indented by a tab.
                    message = $"{message}" + "\n\n" + $"\t{cardUrl}";
                }
                // In the message text, {0} is filled with Product.RalsalioR and {1} with
                // Product.Ralsalio.
                mapi.SendMailPopup(subject, string.Format(message, Product.RalsalioR, Product.Ralsalio));
            } finally {
                foreach (string file in cardFiles) {
                    if (File.Exists(file)) {
                        File.Delete(file);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Does the same as the short-code overload, but writes stubs straight from the given cards
        /// without using the cards index. Each file is recorded for deletion right after it is
        /// written and attached.
        /// </summary>
        public static bool EmailStubs(IList<Card.Base> Cards, string Root) {
            IList<string> cardFiles = new List<string>();
            IList<string> cardNames = new List<string>();
            IList<string> cardUrls = new List<string>();
            try {
                var mapi = new MAPI();
                foreach (Card.Base card in Cards) {
                    string cardFile = $"{Root}\\{card.Filename}";
                    File.WriteAllText(cardFile, card.ToStub(StubFormat.Public));
                    mapi.AddAttachment(cardFile);
                    cardFiles.Add(cardFile);
                    cardNames.Add(card.Filename);
                    cardUrls.Add(card.RalsalioUrl);
                }
                string subject = $"Fw: {Product.Ralsalio} {((cardNames.Count > 1) ? "Cards" : "Card")} - {string.Join(", ", cardNames.ToArray())}";
                var message = string.Join(" ",
                    "An {0} Card is attached to this email. To view the attachment you will need the FREE {1}",
                    "software available from ralsalio.com. If you do not have {1} software installed, you can copy and",
                    "paste the link below into your favourite web browser to view the online version of the attached {1} Card.");
                if (cardUrls.Count > 1) {
                    message = string.Join(" ",
                        "{0} Cards are attached to this email. To view the attachments you will need the FREE {1}",
                        "software available from ralsalio.com. If you do not have {1} software installed, you can copy and ",
                        "paste the links below into your favourite web browser to view the online versions of the attached {1} Cards.");
                }
                foreach (string cardUrl in cardUrls) {
                    message = $"{message}" + "\n\n" + $"\t{cardUrl}";
                }
                mapi.SendMailPopup(subject, string.Format(message, Product.RalsalioR, Product.Ralsalio));
            } finally {
                foreach (string file in cardFiles) {
                    if (File.Exists(file)) {
                        File.Delete(file);
                    }
                }
            }
            return true;
        }

        private static Logger Log = LogManager.GetCurrentClassLogger();
    }
}
