/*
 * Refreshes the ads linked to each card returned by Database.CardExAds("1 hour"). For every row it
 * fetches an ad deck from the service and turns its previews into cards. It then removes the
 * card's old ad links and puts the new ads into Ads and Links. Finally it stamps AdsUpdated and
 * saves the card. A fetch that yields no previews leaves that card unchanged. The GetAds request
 * carries no per-card arguments, so it is repeated once for each row.
 */
namespace Ralsalio.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NLog;
    using Newtonsoft.Json.Linq;
    using Quartz;

    using Ralsalio.Card;
    using Ralsalio.Sql;
    using Ralsalio.Web;

    using Util = Ralsalio.Util;

    public class GetAdsAction
    {
        private RalsalioDatabase Database { get; set; }
        private Logger Log = LogManager.GetCurrentClassLogger();

        public GetAdsAction(RalsalioDatabase Database)
        {
            this.Database = Database;
        }

        public void Execute()
        {
            // Get all CardEx entries where UpdateAds has a value
            //
            using (Adapter CardsAdapter = Database.CardExAds("1 hour"))
            {
                // With no rows the method logs and returns before any service call.
                if (!CardsAdapter.Reader.HasRows)
                {
                    Log.Info("No Ad updates for Cards");
                    return;
                }

                while (CardsAdapter.Reader.Read())
                {
                    // The CardEx is built from the reader's current row, so it must come after
                    // Read.
                    CardEx CardEx = new CardEx(CardsAdapter);
                    Log.Info(String.Format("Updating Ads for {0} v{1}", CardEx.ShortCode, CardEx.CardVersion));

                    // Read Ads
                    //
                    List<Card.Base> Cards = new List<Card.Base>();
                    string Json = Service.GetAds(null, null, ImageQuality.M);
                    IList<JObject> CardJson = JsonUtil.ToJsonDeck(Json);
                    // Header stays null when the deck is empty; only the first deck entry is used
                    // for previews.
                    JObject Header = null;
                    if (CardJson.Count() > 0)
                        Header = CardJson[0];
                    var Previews = JsonUtil.ToPreviewDeck(Header);
                    foreach (JObject Preview in Previews)
                    {
                        Cards.Add(Card.Base.JsonToCard(Preview));
                    }

                    // Swap and save Ads
                    //
                    if (Cards.Count > 0)
                    {
                        // Ads is copied before it is cleared below, so the old ad codes can still
                        // be checked.
                        List<string> OldAds = new List<string>(CardEx.Ads);
                        // A link is dropped only if its short code was an old ad and is not in
                        // Related, so a card that is both ad and related keeps its link. The
                        // matches are collected into a list first, so Links is not changed while
                        // the Where query is still reading it.
                        List<Card.Base> RemoveAds = new List<Base>(CardEx.Links.Where(Link => OldAds.Contains(Link.ShortCode) && !CardEx.Related.Contains(Link.ShortCode)));
                        foreach (var Ad in RemoveAds)
                        {
                            CardEx.Links.Remove(Ad);
                        }

                        CardEx.Ads.Clear();

                        foreach (Card.Base Ad in Cards)
                        {
                            CardEx.Ads.Add(Ad.ShortCode);
                            CardEx.Links.Add(Ad);
                        }

                        // The stamp is local time from DateTime.Now.
                        CardEx.AdsUpdated = DateTime.Now;
                        CardEx.MarkAndExtractPreviews(Database);
                        // The IsPreview flag comes from the same row and is false when the column
                        // is empty.
                        CardEx.Save(Database, SqlUtil.FieldBoolean(CardsAdapter.Reader["IsPreview"], false).Value);
                    }
                }
            }

            return;
        }
    }
}
