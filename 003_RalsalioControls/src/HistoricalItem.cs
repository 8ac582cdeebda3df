/*
 * Pairs a history record with its card and an accessibility flag; Copy assigns all three
 * properties from another instance.
 */
namespace Ralsalio.Controls
{
    public class HistoricalItem
    {
        public Ralsalio.Card.History History { get; set; }
        public Ralsalio.Card.Base Card { get; set; }
        public bool IsAccessible { get; set; }

        public void Copy(HistoricalItem Source)
        {
            this.History = Source.History;
            this.Card = Source.Card;
            this.IsAccessible = Source.IsAccessible;
        }

    }
}
