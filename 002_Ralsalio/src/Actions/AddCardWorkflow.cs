/*
 * AddCardWorkflow runs the steps of adding one card. Arm opens the database plus the downloads,
 * attachments and cards indexes, and Disarm releases them in reverse order. Every step except the
 * constructor reads these fields, so Arm must run first. Download or GenerateDownload fetches or
 * builds the card and replaces CardId, Star and StubFile from it. Scan, Catalogue and Index then
 * use ShortCode and CardId to write the downloads and cards indexes, and Index reads the finished
 * card back.
 */
using Ralsalio.Card;
using Ralsalio.Card.Items;
using Ralsalio.Sql;
using Ralsalio.Web;
using Lucene.Net.Documents;
using Quartz;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;

namespace Ralsalio.Actions
{
    public class AddCardWorkflow
    {
        private string ShortCode { get; set; }
        private string CardId { get; set; }        
        private Ralsalio.Card.Items.Star Star { get; set; }
        
        private Ralsalio.Sql.RalsalioDatabase Database { get; set; }
        private ScanIndex DownloadsIndex { get; set; }
        private ScanIndex AttachmentsIndex { get; set; }
        private CardsIndex CardsIndex { get; set; }
        private string StubFile { get; set; }

        /// <summary>
        /// CurrentVersion reads only the first row returned for ShortCode and gives null when there
        /// is none. Database is set only in Arm, so reading this before Arm dereferences null.
        /// </summary>
        public int? CurrentVersion
        {
            get
            {
                using (Ralsalio.Sql.Adapter adapter = Database.Downloads(ShortCode))
                {
                    if (adapter.Reader.Read())
                    {
                        return SqlUtil.FieldInt(adapter.Reader["CardVersion"], null);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The constructor only stores the keys and opens nothing. CardId may later be replaced by
        /// Download or GenerateDownload.
        /// </summary>
        public AddCardWorkflow(string ShortCode, string CardId)
        {
            this.ShortCode = ShortCode;
            this.CardId = CardId;
        }

        /// <summary>
        /// If one of these opens throws, the fields assigned before it stay set, and Disarm's null
        /// checks let it release just those.
        /// </summary>
        public void Arm()
        {
            Database = new Ralsalio.Sql.RalsalioDatabase(Env.RalsalioDatabasePath, Ralsalio.Web.Service.DatabaseKey);
            DownloadsIndex = new ScanIndex(Env.DownloadsSource);
            DownloadsIndex.Open(Env.DownloadsIndexFolder);
            AttachmentsIndex = new ScanIndex(Env.AttachmentsSource);
            AttachmentsIndex.Open(Env.AttachmentsIndexFolder);
            CardsIndex = new CardsIndex();
            CardsIndex.Open(Env.CardsIndexFolder);
        }

        /// <summary>
        /// The null checks let Disarm run after Arm failed partway through, or after Arm was never
        /// called.
        /// </summary>
        public void Disarm()
        {
            if (CardsIndex != null)
            {
                CardsIndex.Close();
                CardsIndex.Dispose();
            }

            if (AttachmentsIndex != null)
            {
                AttachmentsIndex.Close();
                AttachmentsIndex.Dispose();
            }

            if (DownloadsIndex != null)
            {
                DownloadsIndex.Close();
                DownloadsIndex.Dispose();
            }
            
            if (Database != null)
            {
                Database.Dispose();
            }
        }

        /// <summary>
        /// The login check runs before the subscription check, so a failed login always raises
        /// AuthenticationException, even for an expired subscription.
        /// </summary>
        public void SignIn()
        {
            if (! NetUtil.LogIn(Database, true))
                throw new AuthenticationException(String.Format("Log in failed. Cannot add Card to Cloud account."));

            if (Ralsalio.Web.Service.PlusExpired)
                throw new SubscriptionException(String.Format("Subscription for {0} has expired - unable to add Card to Cloud account. Please renew your subscription and try again. Alternatively, you can add this Card to your Cloud account via the {1} website.", Product.Plus, Product.Ralsalio));
        }

        /// <summary>
        /// When GrabCard returns null, this returns false and leaves CardId, Star and StubFile
        /// unchanged. DeletePreviewImages then still finds Star null unless it was set earlier.
        /// </summary>
        public bool Download(bool OverwriteImages)
        {
            GrabAction grab = new GrabAction(Database);
            Ralsalio.Card.Base card = grab.GrabCard(ShortCode, OverwriteImages);            

            if (card != null)
            {
                grab.UpdateLinkedCardEx(card);
                grab.AddHistory(card, card.Audit.LastDownloadAction);
                CardId = card.CardId;
                Star = card.Star;
                StubFile = grab.Path;
            }

            return card != null;
        }

        /// <summary>
        /// Unlike Download, this does not check the card for null before reading its CardId. The
        /// history entry uses the Generated action.
        /// </summary>
        public void GenerateDownload(string Json)
        {
            GrabAction grab = new GrabAction(Database);            
            Ralsalio.Card.Base card = grab.ReplaceDownload(Json);
            grab.AddHistory(card, HistoryAction.Generated);
            CardId = card.CardId;
            Star = card.Star;
            StubFile = grab.Path;
        }

        /// <summary>
        /// The commit sits in finally, so whatever was indexed before an exception is still
        /// committed. The InTransaction check covers the case where BeginTransaction itself threw.
        /// </summary>
        public void Scan()
        {
            try
            {
                Env.MakeFolderExist(Env.DownloadsIndexFolder);
                DownloadsIndex.BeginTransaction();

                ScanDownloadsAction scan = new ScanDownloadsAction(Database, DownloadsIndex, null);
                // The index is filtered by ShortCode and CardId, which is the CardId from Download
                // or GenerateDownload when either has run.
                scan.Index(Env.ImagesFolder, new string[] { "Source", "Reference", "ShortCode", "CardId", "Star.Id", "Star.StarId", "Audit.JsonCreated" }, ShortCode, CardId);
            }
            finally
            {
                if (DownloadsIndex.InTransaction)
                    DownloadsIndex.CommitTransaction();
            }
        }

        /// <summary>
        /// Star is checked here but not passed on, so this step requires that a Download or
        /// GenerateDownload has succeeded.
        /// </summary>
        public void DeletePreviewImages()
        {
            if (Star == null)
                throw new InvalidOperationException("Star is null");

            DeleteImagesAction deleteImages = new DeleteImagesAction(DownloadsIndex, AttachmentsIndex);
            deleteImages.DeletePreviewImages(ShortCode);
        }

        public void Catalogue()
        {
            // Only the downloads index is given to the catalogue step.
            CatalogueAction action = new CatalogueAction(Database, new List<ScanIndex>() { DownloadsIndex }, null, null);
            action.Catalogue();
            action.Build();
        }

        /// <summary>
        /// Index commits the cards index in finally and then looks up the card by ShortCode and
        /// CardId, returning what CardsIndex.Card returns.
        /// </summary>
        public Ralsalio.Card.Base Index()
        {
            Ralsalio.Card.Base card = null;

            try
            {
                CardsIndex.BeginTransaction();

                IndexAction index = new IndexAction(Database, CardsIndex, null);
                index.Index(new string[] { "ShortCode", "CardId" }, ShortCode, CardId);
            }
            finally
            {
                if (CardsIndex.InTransaction)
                    CardsIndex.CommitTransaction();
            }            

            card = CardsIndex.Card(ShortCode, CardId);
   
            return card;
        }
    }
}
