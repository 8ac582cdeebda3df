namespace Ralsalio.Card.Items
{
    /// <summary>
    /// One entry of a personal card's education, school, college or employer history.
    /// </summary>
    public class History
    {
        public string Description { get; set; }
        public string From { get; set; }
        public string To { get; set; }

        public History(string Description, string From, string To)
        {
            this.Description = Description;
            this.From = From;
            this.To = To;
        }
    }
}
