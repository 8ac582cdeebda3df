using System;
using System.Linq;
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
            // The base class fills the common card fields first; everything below only adds the
            // real-estate sections, so this call must stay at the top.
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
            this.Property.SaleType =
                (SaleType)LuceneUtil.FieldEnumString(
                    Document.Get("Property.SaleType"),
                    typeof(SaleType), SaleType.Unknown);
            // GreenRating and the mobile-home year below are numeric like Built. The neighbouring
            // mobile-home make and type are text read as is.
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
            // Flags are stored as the text of a nullable bool, so true is written as "True" and
            // false as "False". FieldBoolean reads that text back.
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

            this.Price.Rent.Bond = LuceneUtil.FieldInt(Document.Get("Price.Rent.Bond"));
            this.Price.Rent.Price = LuceneUtil.FieldInt(Document.Get("Price.Rent.Price"));
            // Rent price and lease term are each paired with a free-text period field. The numbers
            // alone do not say per what length of time they apply.
            this.Price.Rent.PriceTimeLength = Document.Get("Price.Rent.PriceTimeLength");
            this.Price.Rent.LeaseTerm = LuceneUtil.FieldInt(Document.Get("Price.Rent.LeaseTerm"));
            this.Price.Rent.LeaseTermTimeLength = Document.Get("Price.Rent.LeaseTermTimeLength");
            this.Price.Rent.PriceRangeLow = LuceneUtil.FieldInt(Document.Get("Price.Rent.PriceRangeLow"));
            this.Price.Rent.PriceRangeHigh = LuceneUtil.FieldInt(Document.Get("Price.Rent.PriceRangeHigh"));
            this.Price.Rent.OpenHouseDate = LuceneUtil.FieldDateTime(Document.Get("Price.Rent.OpenHouseDate"));
            this.Price.Rent.OpenHouseDuration = LuceneUtil.FieldInt(Document.Get("Price.Rent.OpenHouseDuration"));

            // The auction group has a reserve price and a range, but no open-house fields.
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
            this.Features.GreenWaterFixtures = LuceneUtil.FieldBoolean(Document.Get("Features.GreenWaterFixtures"));
            this.Features.WaterViews = LuceneUtil.FieldBoolean(Document.Get("Features.WaterViews"));
            this.Features.SewerType = Document.Get("Features.SewerType");

            // Close To
            // ---------------------------------------------------
            this.CloseTo.Schools = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Schools"));
            this.CloseTo.Railway = LuceneUtil.FieldBoolean(Document.Get("CloseTo.Railway"));
            this.CloseTo.ShoppingMall = LuceneUtil.FieldBoolean(Document.Get("CloseTo.ShoppingMall"));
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
            this.Related.Add(Document.Get("BusinessDetails.ShortCode"));
            this.Related.Add(Document.Get("Agent.ShortCode"));
        }

        /// <summary>
        /// Adds the real-estate fields to the base document under the names FromDocument reads;
        /// unset (null) values are left out. Text is analysed, numbers, flags and codes are kept
        /// as single terms.
        /// </summary>
        public override Document ToDocument()
        {
            // The base class builds the document with the common card fields. This method only
            // appends the real-estate fields to it and returns the same object.
            Document Document = base.ToDocument();
            // Each call names the field, gives its value already as a string, and chooses how
            // Lucene indexes it. The lambda closes over the local Document, so all fields land in
            // the document returned at the end.
            Action<string, string, Field.Index> Add = (Name, Value, Index) =>
            {
                // A null value means the property is unset. No field is added in that case, so
                // FromDocument later gets null from Document.Get for it.
                if (Value != null)
                {
                    // Field.Store.YES keeps the original text in the index. Without it,
                    // Document.Get in FromDocument could not read the value back, and the card
                    // would load with that property empty.
                    Document.Add(new Field(Name, Value, Field.Store.YES, Index));
                }
            };

            // Property
            Add("Property.ResidentialCommercial", this.Property.ResidentialCommercial, Field.Index.ANALYZED);
            Add("Property.Zoning", this.Property.Zoning, Field.Index.ANALYZED);
            Add("Property.Type", this.Property.Type, Field.Index.ANALYZED);
            Add("Property.Title", this.Property.Title, Field.Index.ANALYZED);
            // NOT_ANALYZED keeps the whole value as one term. An identifier then matches only
            // exactly, character for character, and is not broken into words.
            Add("Property.Id", this.Property.Id, Field.Index.NOT_ANALYZED);
            // For a nullable number, ?.ToString() yields null when unset, so the field is skipped;
            // otherwise it yields digits, for example 1998 gives "1998". The term is unpadded
            // text, so term order is textual: "10" sorts before "9".
            Add("Property.Built", this.Property.Built?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Property.Material", this.Property.Material, Field.Index.ANALYZED);
            // Unknown is mapped to null so that no field is written. FromDocument then falls back
            // to SaleType.Unknown, and the value survives the round trip. Other values are written
            // by enum name.
            Add("Property.SaleType", this.Property.SaleType == SaleType.Unknown ? null : this.Property.SaleType.ToString(), Field.Index.NOT_ANALYZED);
            Add("Property.GreenRating", this.Property.GreenRating?.ToString(), Field.Index.NOT_ANALYZED);
            // Faces is kept as a single exact term, unlike the surrounding descriptive text
            // fields.
            Add("Property.Faces", this.Property.Faces, Field.Index.NOT_ANALYZED);
            Add("Property.MobileHomeMake", this.Property.MobileHomeMake, Field.Index.ANALYZED);
            Add("Property.MobileHomeType", this.Property.MobileHomeType, Field.Index.ANALYZED);
            Add("Property.MobileHomeYear", this.Property.MobileHomeYear?.ToString(), Field.Index.NOT_ANALYZED);

            // Address Extra
            Add("AddressExtra.Province", this.AddressExtra.Province, Field.Index.ANALYZED);
            Add("AddressExtra.SchoolDistrict", this.AddressExtra.SchoolDistrict, Field.Index.ANALYZED);

            // Rooms
            Add("Rooms.Bedrooms", this.Rooms.Bedrooms?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.Bathrooms", this.Rooms.Bathrooms?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.GarageSpaces", this.Rooms.GarageSpaces?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.Carports", this.Rooms.Carports?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.OpenCarSpaces", this.Rooms.OpenCarSpaces?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.SecuredParkingSpaces", this.Rooms.SecuredParkingSpaces?.ToString(), Field.Index.NOT_ANALYZED);
            // A flag becomes "True" or "False", or no field when null. Because these are
            // unanalysed single terms, a search has to use the exact case, for example "True".
            Add("Rooms.RemoteGarageLock", this.Rooms.RemoteGarageLock?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.Ensuite", this.Rooms.Ensuite?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.Study", this.Rooms.Study?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.Gym", this.Rooms.Gym?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.Workshop", this.Rooms.Workshop?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Rooms.Rumpus", this.Rooms.Rumpus?.ToString(), Field.Index.NOT_ANALYZED);

            // Land
            Add("Land.Unit", this.Land.Unit, Field.Index.NOT_ANALYZED);
            Add("Land.LandSize", this.Land.LandSize?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Land.BuildingSize", this.Land.BuildingSize?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Land.TotalSize", this.Land.TotalSize?.ToString(), Field.Index.NOT_ANALYZED);

            // Price
            Add("Price.Currency", this.Price.Currency, Field.Index.NOT_ANALYZED);
            Add("Price.UnderContract", this.Price.UnderContract?.ToString(), Field.Index.NOT_ANALYZED);

            Add("Price.Sale.Price", this.Price.Sale.Price?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Sale.PriceRangeLow", this.Price.Sale.PriceRangeLow?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Sale.PriceRangeHigh", this.Price.Sale.PriceRangeHigh?.ToString(), Field.Index.NOT_ANALYZED);
            // Dates are written with the ToIsoString extension and read back with
            // LuceneUtil.FieldDateTime. The two must stay in step for the dates to survive a round
            // trip.
            Add("Price.Sale.OpenHouseDate", this.Price.Sale.OpenHouseDate?.ToIsoString(), Field.Index.NOT_ANALYZED);
            Add("Price.Sale.OpenHouseDuration", this.Price.Sale.OpenHouseDuration?.ToString(), Field.Index.NOT_ANALYZED);

            Add("Price.Rent.Bond", this.Price.Rent.Bond?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Rent.Price", this.Price.Rent.Price?.ToString(), Field.Index.NOT_ANALYZED);
            // The rent periods are kept whole as single terms, not split into words, next to the
            // numbers they qualify.
            Add("Price.Rent.PriceTimeLength", this.Price.Rent.PriceTimeLength, Field.Index.NOT_ANALYZED);
            Add("Price.Rent.LeaseTerm", this.Price.Rent.LeaseTerm?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Rent.LeaseTermTimeLength", this.Price.Rent.LeaseTermTimeLength, Field.Index.NOT_ANALYZED);
            Add("Price.Rent.PriceRangeLow", this.Price.Rent.PriceRangeLow?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Rent.PriceRangeHigh", this.Price.Rent.PriceRangeHigh?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Rent.OpenHouseDate", this.Price.Rent.OpenHouseDate?.ToIsoString(), Field.Index.NOT_ANALYZED);
            Add("Price.Rent.OpenHouseDuration", this.Price.Rent.OpenHouseDuration?.ToString(), Field.Index.NOT_ANALYZED);

            // Auction values follow the same rules: numbers as plain decimal text, the date
            // through ToIsoString, and nulls left out.
            Add("Price.Auction.ReservePrice", this.Price.Auction.ReservePrice?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Auction.PriceRangeLow", this.Price.Auction.PriceRangeLow?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Auction.PriceRangeHigh", this.Price.Auction.PriceRangeHigh?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Price.Auction.AuctionDate", this.Price.Auction.AuctionDate?.ToIsoString(), Field.Index.NOT_ANALYZED);

            // Features
            Add("Features.AlarmSystem", this.Features.AlarmSystem?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.Intercom", this.Features.Intercom?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.BuiltInWardrobes", this.Features.BuiltInWardrobes?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.FloorBoards", this.Features.FloorBoards?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.AboveGroundPool", this.Features.AboveGroundPool?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.IndoorPool", this.Features.IndoorPool?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.IngroundPool", this.Features.IngroundPool?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.OutdoorSpa", this.Features.OutdoorSpa?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.IndoorSpa", this.Features.IndoorSpa?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.TennisCourt", this.Features.TennisCourt?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.Balcony", this.Features.Balcony?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.Deck", this.Features.Deck?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.CourtYard", this.Features.CourtYard?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.OutdoorEntertainmentArea", this.Features.OutdoorEntertainmentArea?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.GardenShed", this.Features.GardenShed?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.Fenced", this.Features.Fenced?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.SolarPanels", this.Features.SolarPanels?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.SolarHotWater", this.Features.SolarHotWater?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.WaterTank", this.Features.WaterTank?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.GreyWater", this.Features.GreyWater?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.GreenAppliances", this.Features.GreenAppliances?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.CityViews", this.Features.CityViews?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.DoubleGlazedWindows", this.Features.DoubleGlazedWindows?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.Garden", this.Features.Garden?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.SeparateDiningArea", this.Features.SeparateDiningArea?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.GreenWaterFixtures", this.Features.GreenWaterFixtures?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Features.WaterViews", this.Features.WaterViews?.ToString(), Field.Index.NOT_ANALYZED);
            // SewerType is the only Features field indexed as analysed text, so a search matches
            // single words within it.
            Add("Features.SewerType", this.Features.SewerType, Field.Index.ANALYZED);

            // Close To
            Add("CloseTo.Schools", this.CloseTo.Schools?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Railway", this.CloseTo.Railway?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.ShoppingMall", this.CloseTo.ShoppingMall?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Parks", this.CloseTo.Parks?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.CommunityFacilities", this.CloseTo.CommunityFacilities?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Entertainment", this.CloseTo.Entertainment?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Restaurants", this.CloseTo.Restaurants?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Recreation", this.CloseTo.Recreation?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Healthcare", this.CloseTo.Healthcare?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.EmergencyServices", this.CloseTo.EmergencyServices?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.RailwayLines", this.CloseTo.RailwayLines?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Airports", this.CloseTo.Airports?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.PowerStations", this.CloseTo.PowerStations?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.TrashDumps", this.CloseTo.TrashDumps?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Jails", this.CloseTo.Jails?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.Cemeteries", this.CloseTo.Cemeteries?.ToString(), Field.Index.NOT_ANALYZED);
            Add("CloseTo.EffluentPlant", this.CloseTo.EffluentPlant?.ToString(), Field.Index.NOT_ANALYZED);

            // Furnishings
            Add("Furnishings.Lounge", this.Furnishings.Lounge?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Furnishings.DiningTable", this.Furnishings.DiningTable?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Furnishings.DishWasher", this.Furnishings.DishWasher?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Furnishings.DishWasherType", this.Furnishings.DishWasherType, Field.Index.ANALYZED);
            Add("Furnishings.WashingMachine", this.Furnishings.WashingMachine?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Furnishings.WashingMachineType", this.Furnishings.WashingMachineType, Field.Index.ANALYZED);
            Add("Furnishings.Television", this.Furnishings.Television?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Furnishings.TelevisionType", this.Furnishings.TelevisionType, Field.Index.ANALYZED);
            Add("Furnishings.Fridge", this.Furnishings.Fridge?.ToString(), Field.Index.NOT_ANALYZED);
            Add("Furnishings.FridgeType", this.Furnishings.FridgeType, Field.Index.ANALYZED);

            // Heating and Cooling
            Add("HeatingCooling.DuctedHeating", this.HeatingCooling.DuctedHeating?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.DuctedCooling", this.HeatingCooling.DuctedCooling?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.SplitSystemHeating", this.HeatingCooling.SplitSystemHeating?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.HydronicHeating", this.HeatingCooling.HydronicHeating?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.SplitSystemAc", this.HeatingCooling.SplitSystemAc?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.AirConditioning", this.HeatingCooling.AirConditioning?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.GasHeating", this.HeatingCooling.GasHeating?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.ReverseCycleAc", this.HeatingCooling.ReverseCycleAc?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.EvaporativeCooling", this.HeatingCooling.EvaporativeCooling?.ToString(), Field.Index.NOT_ANALYZED);
            Add("HeatingCooling.WoodHeating", this.HeatingCooling.WoodHeating?.ToString(), Field.Index.NOT_ANALYZED);
            // WoodHeatingType is analysed text, like the other type descriptions.
            Add("HeatingCooling.WoodHeatingType", this.HeatingCooling.WoodHeatingType, Field.Index.ANALYZED);
            Add("HeatingCooling.DuctedVacuum", this.HeatingCooling.DuctedVacuum?.ToString(), Field.Index.NOT_ANALYZED);

            // Other Data
            Add("OtherData.WaterCosts", this.OtherData.WaterCosts?.ToString(), Field.Index.NOT_ANALYZED);
            Add("OtherData.Rates", this.OtherData.Rates?.ToString(), Field.Index.NOT_ANALYZED);
            Add("OtherData.Broadband", this.OtherData.Broadband?.ToString(), Field.Index.NOT_ANALYZED);
            Add("OtherData.BroadbandType", this.OtherData.BroadbandType, Field.Index.ANALYZED);
            Add("OtherData.PayTv", this.OtherData.PayTv?.ToString(), Field.Index.NOT_ANALYZED);
            Add("OtherData.PayTvType", this.OtherData.PayTvType, Field.Index.ANALYZED);
            Add("OtherData.PetRestrictions", this.OtherData.PetRestrictions?.ToString(), Field.Index.NOT_ANALYZED);

            // Business Details
            Add("BusinessDetails.ShortCode", this.BusinessDetails.ShortCode, Field.Index.NOT_ANALYZED);
            Add("BusinessDetails.Title", this.BusinessDetails.Title, Field.Index.ANALYZED);

            // Agent
            Add("Agent.ShortCode", this.Agent.ShortCode, Field.Index.NOT_ANALYZED);
            Add("Agent.FirstName", this.Agent.FirstName, Field.Index.ANALYZED);
            Add("Agent.LastName", this.Agent.LastName, Field.Index.ANALYZED);

            // This method adds no field for Related; FromDocument rebuilds it from the two
            // short-code fields written above.
            return Document;
        }
        #endregion
    }
}
