/*
 * Groups land, building and total sizes as optional whole numbers in one shared Unit string;
 * TotalSize is stored, not summed.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class Land
    {
        public string Unit { get; set; }
        public int? LandSize { get; set; }
        public int? BuildingSize { get; set; }
        public int? TotalSize { get; set; }
    }
}
