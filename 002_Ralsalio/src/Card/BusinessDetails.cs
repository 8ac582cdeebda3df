/*
 * Plain holder pairing a business's short code with its title.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class BusinessDetails
    {
        public string ShortCode { get; set; }
        public string Title { get; set; }
    }
}
