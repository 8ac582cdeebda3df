/*
 * Defines a fixed set of source tags. Each instance pairs a private ordinal with the tag string
 * that ToString returns and that reports add to ticket tags.
 */
namespace Ralsalio.Feedback
{
    public sealed class AppSource
    {
        private int Ordinal { get; set; }

        public string Tag { get; private set; }

        private AppSource(int Ordinal, string Tag)
        {
            this.Ordinal = Ordinal;
            this.Tag     = Tag;
        }

        public override string ToString()
        {
            return Tag;
        }

        public static readonly AppSource Plus         = new AppSource(1, "api_source_plus");
        public static readonly AppSource OutlookAddin = new AppSource(2, "api_source_outlook");
    }
}
