/*
 * Lists a listing's heating, cooling and vacuum systems as nullable flags, where null means not
 * stated.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class HeatingCooling
    {
        public bool? DuctedHeating { get; set; }
        public bool? DuctedCooling { get; set; }
        public bool? SplitSystemHeating { get; set; }
        public bool? HydronicHeating { get; set; }
        public bool? SplitSystemAc { get; set; }
        public bool? AirConditioning { get; set; }
        public bool? GasHeating { get; set; }
        public bool? ReverseCycleAc { get; set; }
        public bool? EvaporativeCooling { get; set; }
        public bool? WoodHeating { get; set; }
        /// <summary>
        /// Only wood heating carries a free-text type, and nothing ties it to WoodHeating, so read
        /// both.
        /// </summary>
        public string WoodHeatingType { get; set; }
        public bool? DuctedVacuum { get; set; }
    }
}
