/*
 * Holds one history row describing a card and the action taken on it. Either constructor runs
 * Initialise first, so every property starts null or at its Unknown or None enum value. The
 * Adapter constructor then overwrites them from the adapter's current reader row through FromRow.
 * TitleDisplay and HistoryType are worked out on each read from the stored properties and are not
 * kept as state.
 */
using System;

using Newtonsoft.Json.Linq;

using Ralsalio.Card.Items;

using Ralsalio.Sql;

namespace Ralsalio.Card
{
    public class History
    {
        #region Properties
        public string HistoryId { get; set; }
        public string Source { get; set; }
        public string ShortCode { get; set; }
        public int? CardVersion { get; set; }
        public CardType CardType { get; set; }
        public string RalsalioId { get; set; }
        public string RalsalioStarId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Empty or null parts become "", so the separators still appear. Example: Title "Acme",
        /// RalsalioId "12", no star id gives "Acme 12*".
        /// </summary>
        public string TitleDisplay
        {
            get
            {
                // The local named ShortCode holds Title, not the ShortCode property.
                string ShortCode = string.IsNullOrEmpty(Title) ? "" : Title;
                string RalsalioId = string.IsNullOrEmpty(this.RalsalioId) ? "" : this.RalsalioId;
                string RalsalioStarId = string.IsNullOrEmpty(this.RalsalioStarId) ? "" : this.RalsalioStarId;
                
                return string.Format("{0} {1}*{2}", ShortCode, RalsalioId, RalsalioStarId);
            }
        }
        public CardImage Thumbnail { get; set; }
        public HistoryAction Action { get; set; }
        /// <summary>
        /// Maps Action to a label: Inserted and Generated share "Download", and None or any
        /// unlisted value gives an empty string.
        /// </summary>
        public string HistoryType
        {
            get
            {
                switch (Action)
                {
                    case HistoryAction.Deleted:
                        return "Removed";
                    case HistoryAction.Inserted:
                    case HistoryAction.Generated:
                        return "Download";
                    case HistoryAction.Reset:
                        return "Reset";
                    case HistoryAction.Updated:
                        return "Update";
                    default:
                        return "";
                }
            }
        }

        public DateTime? Downloaded { get; set; }

        #endregion

        #region Constructor
        public History() { Initialise(); }
        /// <summary>
        /// FromRow only reads columns of the current row and never advances the reader, so the
        /// caller must position it first.
        /// </summary>
        public History(Adapter Adapter) : this() { FromRow(Adapter); }

        #endregion

        #region Init
        protected virtual void Initialise()
        {
            HistoryId = null;
            Source = null;
            ShortCode = null;
            CardVersion = null;
            CardType = CardType.Unknown;
            RalsalioId = null;
            RalsalioStarId = null;
            Title = null;
            Thumbnail = null;
            Action = HistoryAction.None;
            Downloaded = null;
        }
        #endregion

        #region Reader
        protected virtual void FromRow(Ralsalio.Sql.Adapter Adapter)
        {
            HistoryId = SqlUtil.FieldString(Adapter.Reader["HistoryId"]);
            Source = SqlUtil.FieldString(Adapter.Reader["Source"]);
            ShortCode = SqlUtil.FieldString(Adapter.Reader["ShortCode"]);
            CardVersion = SqlUtil.FieldInt(Adapter.Reader["CardVersion"]);

            // Extra
            CardType = (CardType)SqlUtil.FieldEnum(Adapter.Reader["CardType"], typeof(CardType), CardType.Unknown);
            RalsalioId = SqlUtil.FieldString(Adapter.Reader["RalsalioId"]);
            RalsalioStarId = SqlUtil.FieldString(Adapter.Reader["RalsalioStarId"]);
            Title = SqlUtil.FieldString(Adapter.Reader["Title"]);
            // Thumbnail is always a new CardImage here, even for an empty column, so after FromRow
            // it is non-null, unlike after Initialise.
            Thumbnail = new CardImage(SqlUtil.FieldString(Adapter.Reader["Thumbnail"]));

            // History
            Action = (HistoryAction)SqlUtil.FieldEnum(Adapter.Reader["Action"], typeof(HistoryAction), HistoryAction.None);
            // Downloaded comes from the Inserted column; no column of its own name is read.
            Downloaded = SqlUtil.FieldDateTime(Adapter.Reader["Inserted"]);
        }
        #endregion
    }
}
