/*
 * Holds one nullable yes/no flag for each kind of nearby place for a listing, covering both
 * amenities and nuisances. Null means the answer was not given, which is not the same as false.
 * The class derives and checks nothing, so each flag is read and written on its own.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class CloseTo
    {
        public bool? Schools { get; set; }
        public bool? Railway { get; set; }
        public bool? ShoppingMall { get; set; }
        public bool? Parks { get; set; }
        public bool? CommunityFacilities { get; set; }
        public bool? Entertainment { get; set; }
        public bool? Restaurants { get; set; }
        public bool? Recreation { get; set; }
        public bool? Healthcare { get; set; }
        public bool? EmergencyServices { get; set; }
        public bool? RailwayLines { get; set; }
        public bool? Airports { get; set; }
        public bool? PowerStations { get; set; }
        public bool? TrashDumps { get; set; }
        public bool? Jails { get; set; }
        public bool? Cemeteries { get; set; }
        public bool? EffluentPlant { get; set; }
    }
}
