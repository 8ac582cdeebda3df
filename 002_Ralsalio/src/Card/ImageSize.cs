/*
 * Named height preset: CardImage appends Title to file names and resamples to SampleHeight.
 */
namespace Ralsalio.Card
{
    public class ImageSize
    {
        public string Title { get; set; }
        public double MaxHeight { get; set; }
        public double SampleHeight { get; set; }
    }
}
