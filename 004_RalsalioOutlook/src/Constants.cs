namespace Ralsalio.Outlook
{
    public static class Constants
    {
        /// <summary>
        /// Name of the user-defined folder property that marks a card-contacts folder (Functions.GetRalsalioRootFolder adds it).
        /// </summary>
        public static readonly string MessageClassRalsalio = "IPM.Contact.Ralsalio";
    }
}
