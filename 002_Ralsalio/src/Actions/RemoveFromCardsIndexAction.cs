/*
 * Deletes a card's documents from the cards index and removes the folder of grabbed images stored
 * for it. ImagesPath must be read before Remove, because it needs the indexed cards to find the
 * serial that forms the folder name.
 */
using System.Collections.Generic;
using Ralsalio.Actions;
using Ralsalio.Card;
using NLog;

namespace Ralsalio.Actions
{
    public class RemoveFromCardsIndexAction
    {
        public RemoveFromCardsIndexAction(CardsIndex CardsIndex)
        {
            this.CardsIndex = CardsIndex;
        }

        private CardsIndex CardsIndex { get; set; }
        #region Logging
        private Logger Log = LogManager.GetCurrentClassLogger();
        #endregion
        
        public void Remove(string ShortCode)
        {
            //  Remove from Cards Index
            CardsIndex.DeleteCards(ShortCode);
            Log.Trace(string.Format("Deleted all Documents from Card Index for Card '{0}'", ShortCode));
        }

        /// <summary>
        /// Returns the grabbed images folder (Grabbed\ShortCode_Serial, as Base.SetImageMeta names it)
        /// of the first indexed card for the short code, or null if none exist.
        /// </summary>
        public string ImagesPath(string ShortCode)
        {
            IList<Base> Cards = CardsIndex.CardsForShortCode(ShortCode);
            if (Cards.Count > 0)
            {
                // Only the first card's serial is used, so the path points to one folder even when
                // several cards share the short code.
                return string.Format(@"{0}\{1}_{2}", Card.Items.CardImage.GrabbedImagesFolder, ShortCode, Cards[0].Audit.Serial);
            }
            return null;
        }

        public void RemoveImages(string ImagesPath)
        {
            // A null path, returned when no cards were indexed, means there is nothing to delete.
            if (string.IsNullOrEmpty(ImagesPath))
                return;
            string JpgStorageFolder = string.Format(@"{0}\{1}", Env.ImagesFolder, ImagesPath);
            if (System.IO.Directory.Exists(JpgStorageFolder))
            {
                // The folder under the images root is deleted recursively with all its files, and
                // only when it exists.
                System.IO.Directory.Delete(JpgStorageFolder, true);
            }
        }
    }
}
