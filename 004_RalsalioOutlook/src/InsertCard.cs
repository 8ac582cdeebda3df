namespace Ralsalio.Outlook
{
    /// <summary>
    /// A card contact listed in the "Add image" dialog of the signature editor. CardType is "1" listing, "2" business, "3" personal.
    /// </summary>
    public class InsertCard
    {
        public InsertCard(string FileAs, string FullName, string Company, string CardType, string ShortCode, string CardVersion, string Uri)
        {
            this.FileAs = FileAs;
            this.FullName = FullName;
            this.Company = Company;
            this.CardType = CardType;
            this.ShortCode = ShortCode;
            this.CardVersion = CardVersion;
            this.Uri = Uri;
        }

        public string FileAs { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
        public string CardType { get; set; }
        public string ShortCode { get; set; }
        public string CardVersion { get; set; }
        public string Uri { get; set; }
    }
}
