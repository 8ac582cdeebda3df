/*
 * Holds a listing's fixtures and extras as nullable flags, where null means unknown rather than
 * absent, plus one free-text sewer type. No member reads another, so callers set and read each
 * flag on its own.
 */
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class Features
    {
        public bool? AlarmSystem { get; set; }
        public bool? Intercom { get; set; }
        public bool? BuiltInWardrobes { get; set; }

        public bool? FloorBoards { get; set; }
        public bool? AboveGroundPool { get; set; }
        public bool? IndoorPool { get; set; }
        public bool? IngroundPool { get; set; }
        public bool? OutdoorSpa { get; set; }
        public bool? IndoorSpa { get; set; }
        public bool? TennisCourt { get; set; }
        public bool? Balcony { get; set; }
        public bool? Deck { get; set; }
        public bool? CourtYard { get; set; }
        public bool? OutdoorEntertainmentArea { get; set; }

        public bool? GardenShed { get; set; }
        public bool? Fenced { get; set; }

        public bool? SolarPanels { get; set; }
        public bool? SolarHotWater { get; set; }
        public bool? WaterTank { get; set; }
        public bool? GreyWater { get; set; }
        public bool? GreenAppliances { get; set; }
        public bool? CityViews { get; set; }
        public bool? DoubleGlazedWindows { get; set; }
        public bool? Garden { get; set; }
        public bool? SeparateDiningArea { get; set; }
        public bool? GreenWaterFixtures { get; set; }
        public bool? WaterViews { get; set; }
        /// <summary>
        /// SewerType is the only text member, and its values are not checked here, so it can be
        /// null or empty.
        /// </summary>
        public string SewerType { get; set; }
    }
}
