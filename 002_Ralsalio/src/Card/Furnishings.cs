/*
 * Records which furnishings come with a listing as nullable flags, most paired with a free-text
 * type.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class Furnishings
    {
        public bool? DiningTable { get; set; }
        public bool? Lounge { get; set; }
        public bool? DishWasher { get; set; } 
        /// <summary>
        /// A flag and its type are independent, so a type can be set while the flag is false or
        /// null.
        /// </summary>
        public string DishWasherType { get; set; }
        public bool? WashingMachine { get; set; }
        public string WashingMachineType { get; set; }
        public bool? Television { get; set; }
        public string TelevisionType { get; set; }
        public bool? Fridge { get; set; }
        public string FridgeType { get; set; }
    }
}
