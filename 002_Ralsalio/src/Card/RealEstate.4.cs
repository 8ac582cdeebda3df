using System;
using System.Linq;
using Castalia;
using Lucene.Net.Documents;

namespace Ralsalio.Card
{
    /// <summary>
    /// The RealEstate class inherits from the Base class.
    /// </summary>
    public partial class RealEstate : Base
    {
        #region Serialization
        /// <summary>
        /// Populates this Real Estate card from 
        /// a Lucene.NET document object.
        /// </summary>
        /// <param name="Document">
        /// The populated Lucene.NET document object.
        /// </param>
        protected override void FromDocument(Document Document)
        {
            // The base class fills the fields shared by every card first, and this override then
            // adds the real-estate fields on top of them.
            base.FromDocument(Document);

            // Property
            // ---------------------------------------------------
            this.Property.ResidentialCommercial = Document.Get("Property.ResidentialCommercial");
            this.Property.Zoning = Document.Get("Property.Zoning");
            this.Property.Type = Document.Get("Property.Type");
            this.Property.Title = Document.Get("Property.Title");
            this.Property.Id = Document.Get("Property.Id");
            this.Property.Built = LuceneUtil.FieldInt(Document.Get("Property.Built"));
            this.Property.Material = Document.Get("Property.Material");
            // SaleType.Unknown is passed as the value to use when the stored string is absent or
            // names no SaleType member. This keeps the property a defined enum value instead of
            // leaving it to a failed parse.
            this.Property.SaleType =
                (SaleType)LuceneUtil.FieldEnumString(
                    Document.Get("Property.SaleType"),
                    typeof(SaleType), SaleType.Unknown);
            this.Property.GreenRating = LuceneUtil.FieldInt(Document.Get("Property.GreenRating"));
            this.Property.Faces = Document.Get("Property.Faces");
            this.Property.MobileHomeMake = Document.Get("Property.MobileHomeMake");
            this.Property.MobileHomeType = Document.Get("Property.MobileHomeType");
            this.Property.MobileHomeYear = LuceneUtil.FieldInt(Document.Get("Property.MobileHomeYear"));

            // Address Extra
            // ---------------------------------------------------
            this.AddressExtra.Province = Document.Get("AddressExtra.Province");
            this.AddressExtra.SchoolDistrict = Document.Get("AddressExtra.SchoolDistrict");

            // Rooms
            // ---------------------------------------------------
            this.Rooms.Bedrooms = LuceneUtil.FieldInt(Document.Get("Rooms.Bedrooms"));
            this.Rooms.Bathrooms = LuceneUtil.FieldInt(Document.Get("Rooms.Bathrooms"));
            this.Rooms.GarageSpaces = LuceneUtil.FieldInt(Document.Get("Rooms.GarageSpaces"));
            this.Rooms.Carports = LuceneUtil.FieldInt(Document.Get("Rooms.Carports"));
            this.Rooms.OpenCarSpaces = LuceneUtil.FieldInt(Document.Get("Rooms.OpenCarSpaces"));
            this.Rooms.SecuredParkingSpaces = LuceneUtil.FieldInt(Document.Get("Rooms.SecuredParkingSpaces"));
            this.Rooms.RemoteGarageLock = LuceneUtil.FieldBoolean(Document.Get("Rooms.RemoteGarageLock"));
            this.Rooms.Ensuite = LuceneUtil.FieldBoolean(Document.Get("Rooms.Ensuite"));
            this.Rooms.Study = LuceneUtil.FieldBoolean(Document.Get("Rooms.Study"));
            this.Rooms.Gym = LuceneUtil.FieldBoolean(Document.Get("Rooms.Gym"));
            this.Rooms.Workshop = LuceneUtil.FieldBoolean(Document.Get("Rooms.Workshop"));
            this.Rooms.Rumpus = LuceneUtil.FieldBoolean(Document.Get("Rooms.Rumpus"));

            // Land
            // ---------------------------------------------------
            this.Land.Unit = Document.Get("Land.Unit");
            this.Land.LandSize = LuceneUtil.FieldInt(Document.Get("Land.LandSize"));
            this.Land.BuildingSize = LuceneUtil.FieldInt(Document.Get("Land.BuildingSize"));
            this.Land.TotalSize = LuceneUtil.FieldInt(Document.Get("Land.TotalSize"));

            // Price
            // ---------------------------------------------------
            this.Price.Currency = Document.Get("Price.Currency");
            this.Price.UnderContract = LuceneUtil.FieldBoolean(Document.Get("Price.UnderContract"));

            this.Price.Sale.Price = LuceneUtil.FieldInt(Document.Get("Price.Sale.Price"));
            this.Price.Sale.PriceRangeLow = LuceneUtil.FieldInt(Document.Get("Price.Sale.PriceRangeLow"));
            this.Price.Sale.PriceRangeHigh = LuceneUtil.FieldInt(Document.Get("Price.Sale.PriceRangeHigh"));
            this.Price.Sale.OpenHouseDate = LuceneUtil.FieldDateTime(Document.Get("Price.Sale.OpenHouseDate"));
            this.Price.Sale.OpenHouseDuration = LuceneUtil.FieldInt(Document.Get("Price.Sale.OpenHouseDuration"));

            // The rent price and lease term are numbers whose period is held separately in
            // PriceTimeLength and LeaseTermTimeLength. Read the number and its period together,
            // never on their own.
            this.Price.Rent.Bond = LuceneUtil.FieldInt(Document.Get("Price.Rent.Bond"));
            this.Price.Rent.Price = LuceneUtil.FieldInt(Document.Get("Price.Rent.Price"));
            this.Price.Rent.PriceTimeLength = Document.Get("Price.Rent.PriceTimeLength");
            this.Price.Rent.LeaseTerm = LuceneUtil.FieldInt(Document.Get("Price.Rent.LeaseTerm"));
            this.Price.Rent.LeaseTermTimeLength = Document.Get("Price.Rent.LeaseTermTimeLength");
            this.Price.Rent.PriceRangeLow = LuceneUtil.FieldInt(Document.Get("Price.Rent.PriceRangeLow"));
            this.Price.Rent.PriceRangeHigh = LuceneUtil.FieldInt(Document.Get("Price.Rent.PriceRangeHigh"));
            this.Price.Rent.OpenHouseDate = LuceneUtil.FieldDateTime(Document.Get("Price.Rent.OpenHouseDate"));
            this.Price.Rent.OpenHouseDuration = LuceneUtil.FieldInt(Document.Get("Price.Rent.OpenHouseDuration"));

            this.Price.Auction.ReservePrice = LuceneUtil.FieldInt(Document.Get("Price.Auction.ReservePrice"));
            this.Price.Auction.PriceRangeLow = LuceneUtil.FieldInt(Document.Get("Price.Auction.PriceRangeLow"));
            this.Price.Auction.PriceRangeHigh = LuceneUtil.FieldInt(Document.Get("Price.Auction.PriceRangeHigh"));
            this.Price.Auction.AuctionDate = LuceneUtil.FieldDateTime(Document.Get("Price.Auction.AuctionDate"));

            // Features
            // ---------------------------------------------------
            this.Features.AlarmSystem = LuceneUtil.FieldBoolean(Document.Get("Features.AlarmSystem"));
            this.Features.Intercom = LuceneUtil.FieldBoolean(Document.Get("Features.Intercom"));
            this.Features.BuiltInWardrobes = LuceneUtil.FieldBoolean(Document.Get("Features.BuiltInWardrobes"));
            this.Features.FloorBoards = LuceneUtil.FieldBoolean(Document.Get("Features.FloorBoards"));
            this.Features.AboveGroundPool = LuceneUtil.FieldBoolean(Document.Get("Features.AboveGroundPool"));
            this.Features.IndoorPool = LuceneUtil.FieldBoolean(Document.Get("Features.IndoorPool"));
            this.Features.IngroundPool = LuceneUtil.FieldBoolean(Document.Get("Features.IngroundPool"));
            this.Features.OutdoorSpa = LuceneUtil.FieldBoolean(Document.Get("Features.OutdoorSpa"));
            this.Features.IndoorSpa = LuceneUtil.FieldBoolean(Document.Get("Features.IndoorSpa"));
            this.Features.TennisCourt = LuceneUtil.FieldBoolean(Document.Get("Features.TennisCourt"));
            this.Features.Balcony = LuceneUtil.FieldBoolean(Document.Get("Features.Balcony"));
            this.Features.Deck = LuceneUtil.FieldBoolean(Document.Get("Features.Deck"));
            this.Features.CourtYard = LuceneUtil.FieldBoolean(Document.Get("Features.CourtYard"));
            this.Features.OutdoorEntertainmentArea = LuceneUtil.FieldBoolean(Document.Get("Features.OutdoorEntertainmentArea"));
            this.Features.GardenShed = LuceneUtil.FieldBoolean(Document.Get("Features.GardenShed"));
            this.Features.Fenced = LuceneUtil.FieldBoolean(Document.Get("Features.Fenced"));
            this.Features.SolarPanels = LuceneUtil.FieldBoolean(Document.Get("Features.SolarPanels"));
            this.Features.SolarHotWater = LuceneUtil.FieldBoolean(Document.Get("Features.SolarHotWater"));
            this.Features.WaterTank = LuceneUtil.FieldBoolean(Document.Get("Features.WaterTank"));
            this.Features.GreyWater = LuceneUtil.FieldBoolean(Document.Get("Features.GreyWater"));
            this.Features.GreenAppliances = LuceneUtil.FieldBoolean(Document.Get("Features.GreenAppliances"));
            this.Features.CityViews = LuceneUtil.FieldBoolean(Document.Get("Features.CityViews"));
            this.Features.DoubleGlazedWindows = LuceneUtil.FieldBoolean(Document.Get("Features.DoubleGlazedWindows"));
            this.Features.Garden = LuceneUtil.FieldBoolean(Document.Get("Features.Garden"));
            this.Features.SeparateDiningArea = LuceneUtil.FieldBoolean(Document.Get("Features.SeparateDiningArea"));
            this.Features.GreenWaterFixtures = LuceneUtil.FieldBoolean(Document.Get("Features.SeparateDiningArea"));
            this.Features.WaterViews = LuceneUtil.FieldBoolean(Document.Get("Features.WaterViews"));
            this.Features.SewerType = Document.Get("Features.SewerType");

            // Close To
            // ---------------------------------------------------
            this.CloseTo.Schools = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Schools"));
            this.CloseTo.Railway = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Railway"));
            this.CloseTo.ShoppingMall = LuceneUtil.FieldBoolean(Document.Get("CloseTo.ShoppongMall"));
            this.CloseTo.Parks = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Parks"));
            this.CloseTo.CommunityFacilities = LuceneUtil.FieldBoolean(Document.Get("CloseTo.CommunityFacilities"));
            this.CloseTo.Entertainment = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Entertainment"));
            this.CloseTo.Restaurants = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Restaurants"));
            this.CloseTo.Recreation = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Recreation"));
            this.CloseTo.Healthcare = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Healthcare"));
            this.CloseTo.EmergencyServices = LuceneUtil.FieldBoolean(Document.Get("CloseTo.EmergencyServices"));
            this.CloseTo.RailwayLines = LuceneUtil.FieldBoolean(Document.Get("CloseTo.RailwayLines"));
            this.CloseTo.Airports = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Airports"));
            this.CloseTo.PowerStations = LuceneUtil.FieldBoolean(Document.Get("CloseTo.PowerStations"));
            this.CloseTo.TrashDumps = LuceneUtil.FieldBoolean(Document.Get("CloseTo.TrashDumps"));
            this.CloseTo.Jails = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Jails"));
            this.CloseTo.Cemeteries = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Cemeteries"));
            this.CloseTo.EffluentPlant = LuceneUtil.FieldBoolean(Document.Get("CloseTo.EffluentPlant"));

            // Furnishings
            // ---------------------------------------------------
            this.Furnishings.Lounge = LuceneUtil.FieldBoolean(Document.Get("Furnishings.Lounge"));
            this.Furnishings.DiningTable = LuceneUtil.FieldBoolean(Document.Get("Furnishings.DiningTable"));
            this.Furnishings.DishWasher = LuceneUtil.FieldBoolean(Document.Get("Furnishings.DishWasher"));
            // Each appliance has a boolean flag and a separate free-text type. The two are read
            // independently, so a type string can be present while the flag is false.
            this.Furnishings.DishWasherType = Document.Get("Furnishings.DishWasherType");
            this.Furnishings.WashingMachine = LuceneUtil.FieldBoolean(Document.Get("Furnishings.WashingMachine"));
            this.Furnishings.WashingMachineType = Document.Get("Furnishings.WashingMachineType");
            this.Furnishings.Television = LuceneUtil.FieldBoolean(Document.Get("Furnishings.Television"));
            this.Furnishings.TelevisionType = Document.Get("Furnishings.TelevisionType");
            this.Furnishings.Fridge = LuceneUtil.FieldBoolean(Document.Get("Furnishings.Fridge"));
            this.Furnishings.FridgeType = Document.Get("Furnishings.FridgeType");

            // Heating and Cooling
            // ---------------------------------------------------
            this.HeatingCooling.DuctedHeating = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.DuctedHeating"));
            this.HeatingCooling.DuctedCooling = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.DuctedCooling"));
            this.HeatingCooling.SplitSystemHeating = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.SplitSystemHeating"));
            this.HeatingCooling.HydronicHeating = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.HydronicHeating"));
            this.HeatingCooling.SplitSystemAc = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.SplitSystemAc"));
            this.HeatingCooling.AirConditioning = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.AirConditioning"));
            this.HeatingCooling.GasHeating = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.GasHeating"));
            this.HeatingCooling.ReverseCycleAc = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.ReverseCycleAc"));
            this.HeatingCooling.EvaporativeCooling = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.EvaporativeCooling"));
            this.HeatingCooling.WoodHeating = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.WoodHeating"));
            // WoodHeatingType is the only text field in the heating and cooling group. Every other
            // entry in this group is a boolean flag.
            this.HeatingCooling.WoodHeatingType = Document.Get("HeatingCooling.WoodHeatingType");
            this.HeatingCooling.DuctedVacuum = LuceneUtil.FieldBoolean(Document.Get("HeatingCooling.DuctedVacuum"));

            // Other Data
            // ---------------------------------------------------
            this.OtherData.WaterCosts = LuceneUtil.FieldInt(Document.Get("OtherData.WaterCosts"));
            this.OtherData.Rates = LuceneUtil.FieldInt(Document.Get("OtherData.Rates"));
            this.OtherData.Broadband = LuceneUtil.FieldBoolean(Document.Get("OtherData.Broadband"));
            this.OtherData.BroadbandType = Document.Get("OtherData.BroadbandType");
            this.OtherData.PayTv = LuceneUtil.FieldBoolean(Document.Get("OtherData.PayTv"));
            this.OtherData.PayTvType = Document.Get("OtherData.PayTvType");
            this.OtherData.PetRestrictions = LuceneUtil.FieldBoolean(Document.Get("OtherData.PetRestrictions"));

            // Business Details
            // ---------------------------------------------------
            this.BusinessDetails.ShortCode = Document.Get("BusinessDetails.ShortCode");
            this.BusinessDetails.Title = Document.Get("BusinessDetails.Title");

            // Agent
            // ---------------------------------------------------
            this.Agent.ShortCode = Document.Get("Agent.ShortCode");
            this.Agent.FirstName = Document.Get("Agent.FirstName");
            this.Agent.LastName = Document.Get("Agent.LastName");

            // Related - business shortcode and agent shortcode.
            // ---------------------------------------------------
            this.Related.Clear();
            // The business short code is added first and the agent short code second. The values
            // are read again from the same keys used for BusinessDetails.ShortCode and
            // Agent.ShortCode, so the links always match those two properties.
            this.Related.Add(Document.Get("BusinessDetails.ShortCode"));
            this.Related.Add(Document.Get("Agent.ShortCode"));
        }
        #endregion
    }
}
