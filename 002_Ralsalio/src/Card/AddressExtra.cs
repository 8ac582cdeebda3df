/*
 * Plain holder for an address's province and school district text.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class AddressExtra
    {
        public string Province { get; set; }

        public string SchoolDistrict { get; set; }
    }
}
