/*
 * Models a real estate listing as a card that keeps its listing data in separate item groups:
 * property, extra address, rooms, land, price, features, nearby places, furnishings, heating and
 * cooling, other data, agency and agent. Initialise sets the card type and gives every group a
 * fresh object with each field unset. FromJson first lets the base read its own fields, then fills
 * each group from dotted keys and rebuilds the Related list from the agency and agent short codes.
 * AgencyLink and AgentLink turn those same short codes into CardLink values, matching them against
 * the cards already held in CardEx.Links.
 */
namespace Ralsalio.Card
{
    #region Imports

    using System;
    using System.Linq;

    using Newtonsoft.Json.Linq;

    using Lucene.Net.Documents;
    using Lucene.Net.Util;
    using Lucene.Net.Index;

    using Ralsalio.Card.Items;

    #endregion

    /// <summary>
    /// RealEstate is a subclass of a Card. It represents a Card that contains Real Estate data
    /// </summary>
    public partial class RealEstate : Base
    {
        #region Properties

        /// <summary>
        /// The Card type
        /// </summary>
        public override string CardTypeDisplay
        {
            get
            {
                // The label is a fixed string, not read from CardType, so changing the card type
                // set in Initialise does not change what is displayed here.
                return "Real Estate";
            }
        }

        /// <summary>
        /// The Card sub-type
        /// </summary>
        public override string CardSubTypeDisplay
        {
            get
            {
                // This returns the same text as CardTypeDisplay, so a real estate card shows the
                // same label for its type and its sub-type.
                return "Real Estate";
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// The Card Property data
        /// </summary>
        public Property Property { get; set; }

        /// <summary>
        /// The Card Extra Address data
        /// </summary>
        public AddressExtra AddressExtra { get; set; }

        /// <summary>
        /// The Card Rooms data
        /// </summary>
        public Rooms Rooms { get; set; }

        /// <summary>
        /// The Card Land data
        /// </summary>
        public Land Land { get; set; }

        /// <summary>
        /// The Card Price data
        /// </summary>
        public Price Price { get; set; }

        /// <summary>
        /// The Card Features data
        /// </summary>
        public Features Features { get; set; }

        /// <summary>
        /// Close to data
        /// </summary>
        public CloseTo CloseTo { get; set; }

        /// <summary>
        /// Furnishings data
        /// </summary>
        public Furnishings Furnishings { get; set; }

        /// <summary>
        /// Heating & cooling data
        /// </summary>
        public HeatingCooling HeatingCooling { get; set; }

        /// <summary>
        /// Other data
        /// </summary>
        public OtherData OtherData { get; set; }

        /// <summary>
        /// The Business Details data
        /// </summary>
        public BusinessDetails BusinessDetails { get; set; }

        /// <summary>
        /// The Agent data
        /// </summary>
        public Agent Agent { get; set; }

        /// <summary>
        /// The Business Details data as a Card Link
        /// </summary>
        public CardLink AgencyLink
        {
            get
            {
                // Reading this dereferences BusinessDetails, so the group must exist, as
                // Initialise makes it. The result is null while BusinessDetails.ShortCode is null
                // or empty, which is the case until FromJson reads a short code.
                return Link(BusinessDetails.ShortCode, "Agency");
            }
        }

        /// <summary>
        /// The Agent data as a Card Link
        /// </summary>
        public CardLink AgentLink
        {
            get
            {
                // This works the same way as AgencyLink but uses the Agent group. It needs Agent
                // to be non-null and gives null until an agent short code has been loaded.
                return Link(Agent.ShortCode, "Agent");
            }
        }

        /// <summary>
        /// A link to the card with this short code, its card taken from the CardEx links (null
        /// while that card is not loaded); null without a short code.
        /// </summary>
        private CardLink Link(string ShortCode, string Type)
        {
            // A card link without a short code has nothing to point at, so callers of AgencyLink
            // and AgentLink must allow for a null result instead of an empty CardLink.
            if (string.IsNullOrEmpty(ShortCode))
            {
                return null;
            }
            // Null entries in CardEx.Links are skipped. The comparison uses string equality, so it
            // is exact and case-sensitive. If two linked cards share a short code, the first one
            // in list order wins. For example, with links [null, card "AB1"], the code "AB1" finds
            // that card, while "ab1" leaves Card null.
            Base Card = CardEx == null ? null : CardEx.Links.Where(Link => Link != null && Link.ShortCode == ShortCode).FirstOrDefault();
            // A CardLink is built even when no card was found. It still carries the short code and
            // the type label ("Agency" or "Agent"), and only its card is null until the linked
            // card is loaded into CardEx.
            return new CardLink(ShortCode, Type, Card);
        }

        /// <summary>
        /// Name display returns the Real Estate address
        /// </summary>
        public override string NameDisplay
        {
            get
            {
                // The display name comes from the base Address in its one-line form, so it follows
                // whatever address the base holds and has no fallback of its own when that address
                // is blank.
                return Address.OneLine;
            }
        }

        #endregion

        #region Constructors & De-Constructors

        /// <summary>
        /// Creates a new instance of RealEstate
        /// </summary>
        public RealEstate() : base()
        {
        }

        /// <summary>
        /// Creates a new instance of RealEstate with a JObject. The JObject is only used to quickly create a RealEstate.
        /// </summary>
        /// <param name="JsonObject">The JSON to create the RealEstate.</param>
        public RealEstate(JObject JsonObject) : base(JsonObject)
        {
        }

        /// <summary>
        /// Creates a new instance of RealEstate with a Lucene.Net document.
        /// </summary>
        /// <param name="Document">The information to create the RealEstate.</param>
        public RealEstate(Document Document)
            : base(Document)
        {
        }

        #endregion

        #region Initialise

        /// <summary>
        /// Initialises this Card
        /// </summary>
        protected override void Initialise()
        {
            // Initialise the base
            base.Initialise();

            // Set card type
            CardType = CardType.RealEstate;

            // Create new properties
            Property = new Property();
            // Each field is set to null straight after construction, so every field reads as not
            // given until FromJson supplies a value. This keeps a card built without data
            // distinguishable from one whose values are zero or false.
            Property.ResidentialCommercial = null;
            Property.Zoning = null;
            Property.Type = null;
            Property.Title = null;
            Property.Id = null;
            Property.Built = null;
            Property.Material = null;
            // The sale type is the one field that starts as an enum member rather than null.
            // Unknown is the same fallback that FromJson passes when it reads sale_type, so a
            // fresh card and a card without a readable sale type look alike.
            Property.SaleType = SaleType.Unknown;
            Property.GreenRating = null;
            Property.Faces = null;
            Property.MobileHomeMake = null;
            Property.MobileHomeType = null;
            Property.MobileHomeYear = null;

            // Province and school district sit in their own group next to the base address, rather
            // than inside it.
            AddressExtra = new AddressExtra();
            AddressExtra.Province = null;
            AddressExtra.SchoolDistrict = null;

            // The room counts (bedrooms, bathrooms, parking) are the fields FromJson later reads
            // as integers. The remaining room fields, from RemoteGarageLock down, are yes/no
            // flags.
            Rooms = new Rooms();
            Rooms.Bedrooms = null;
            Rooms.Bathrooms = null;
            Rooms.GarageSpaces = null;
            Rooms.Carports = null;
            Rooms.OpenCarSpaces = null;
            Rooms.SecuredParkingSpaces = null;
            Rooms.RemoteGarageLock = null;
            Rooms.Ensuite = null;
            Rooms.Study = null;
            Rooms.Gym = null;
            Rooms.Workshop = null;
            Rooms.Rumpus = null;

            // The land and building sizes are held as plain numbers, and Land.Unit is a separate
            // text field that says how they are measured.
            Land = new Land();
            Land.Unit = null;
            Land.LandSize = null;
            Land.BuildingSize = null;
            Land.TotalSize = null;

            // Currency and UnderContract apply to the whole price. Each way of selling then gets
            // its own sub-object below, so sale, rent and auction figures can all be present on
            // one card at once.
            Price = new Price();
            Price.Currency = null;
            Price.UnderContract = null;
            // Price.SaleType here is a type nested inside Price that holds the sale figures. It is
            // not the SaleType enum assigned to Property.SaleType above, even though the two share
            // a name.
            Price.Sale = new Price.SaleType();
            Price.Sale.Price = null;
            Price.Sale.PriceRangeLow = null;
            Price.Sale.PriceRangeHigh = null;
            Price.Sale.OpenHouseDate = null;
            Price.Sale.OpenHouseDuration = null;

            // The rent figures add a bond and a lease term to the price range and open house
            // fields that sales also have. The price and the lease term each come with their own
            // time-length text.
            Price.Rent = new Price.RentType();
            Price.Rent.Bond = null;
            Price.Rent.Price = null;
            Price.Rent.PriceTimeLength = null;
            Price.Rent.LeaseTerm = null;
            Price.Rent.LeaseTermTimeLength = null;
            Price.Rent.PriceRangeLow = null;
            Price.Rent.PriceRangeHigh = null;
            Price.Rent.OpenHouseDate = null;
            Price.Rent.OpenHouseDuration = null;

            // An auction has a reserve price and an auction date in place of open house fields.
            Price.Auction = new Price.AuctionType();
            Price.Auction.ReservePrice = null;
            Price.Auction.PriceRangeLow = null;
            Price.Auction.PriceRangeHigh = null;
            Price.Auction.AuctionDate = null;

            // The blank lines split the feature flags into clusters, and FromJson reads them in
            // the same order. SewerType is the only feature held as text rather than a flag.
            Features = new Features();
            Features.AlarmSystem = null;
            Features.Intercom = null;
            Features.BuiltInWardrobes = null;
            Features.FloorBoards = null;

            Features.AboveGroundPool = null;
            Features.IndoorPool = null;
            Features.IngroundPool = null;
            Features.OutdoorSpa = null;
            Features.IndoorSpa = null;
            Features.TennisCourt = null;

            Features.Balcony = null;
            Features.Deck = null;
            Features.CourtYard = null;
            Features.OutdoorEntertainmentArea = null;
            Features.GardenShed = null;
            Features.Fenced = null;

            Features.SolarPanels = null;
            Features.SolarHotWater = null;
            Features.WaterTank = null;
            Features.GreyWater = null;
            Features.GreenAppliances = null;

            Features.CityViews = null;
            Features.DoubleGlazedWindows = null;
            Features.Garden = null;
            Features.SeparateDiningArea = null;
            Features.GreenWaterFixtures = null;

            Features.WaterViews = null;
            Features.SewerType = null;

            // Every nearby-place entry is a single flag. The list covers wanted places, such as
            // schools and parks, and unwanted ones, such as airports and jails, without marking
            // which is which.
            CloseTo = new CloseTo();
            CloseTo.Schools = null;
            CloseTo.Railway = null;
            CloseTo.ShoppingMall = null;
            CloseTo.Parks = null;
            CloseTo.CommunityFacilities = null;
            CloseTo.Entertainment = null;
            CloseTo.Restaurants = null;
            CloseTo.Recreation = null;
            CloseTo.Healthcare = null;
            CloseTo.EmergencyServices = null;            
            CloseTo.RailwayLines = null;
            CloseTo.Airports = null;
            CloseTo.PowerStations = null;
            CloseTo.TrashDumps = null;
            CloseTo.Jails = null;
            CloseTo.Cemeteries = null;
            CloseTo.EffluentPlant = null;

            // Each appliance that has a type is stored as a pair: a flag for whether it is
            // present, and a text field for its kind.
            Furnishings = new Furnishings();
            Furnishings.Lounge = null;
            Furnishings.DiningTable = null;
            Furnishings.DishWasher = null;
            Furnishings.DishWasherType = null;
            Furnishings.WashingMachine = null;
            Furnishings.WashingMachineType = null;
            Furnishings.Television = null;
            Furnishings.TelevisionType = null;
            Furnishings.Fridge = null;
            Furnishings.FridgeType = null;

            // Heating and cooling are flags, with WoodHeatingType as the only text detail in this
            // group.
            HeatingCooling = new HeatingCooling();
            HeatingCooling.DuctedHeating = null;
            HeatingCooling.DuctedCooling = null;
            HeatingCooling.SplitSystemHeating = null;
            HeatingCooling.HydronicHeating = null;
            HeatingCooling.SplitSystemAc = null;
            HeatingCooling.AirConditioning = null;
            HeatingCooling.GasHeating = null;
            HeatingCooling.ReverseCycleAc = null;
            HeatingCooling.EvaporativeCooling = null;
            HeatingCooling.WoodHeating = null;
            HeatingCooling.WoodHeatingType = null;
            HeatingCooling.DuctedVacuum = null;

            // Water costs and rates are numbers, while broadband and pay TV follow the same
            // pattern of a flag plus a type text.
            OtherData = new OtherData();
            OtherData.WaterCosts = null;
            OtherData.Rates = null;
            OtherData.Broadband = null;
            OtherData.BroadbandType = null;
            OtherData.PayTv = null;
            OtherData.PayTvType = null;
            OtherData.PetRestrictions = null;

            // A null ShortCode here keeps AgencyLink null until FromJson fills it in.
            BusinessDetails = new BusinessDetails();
            BusinessDetails.ShortCode = null;
            BusinessDetails.Title = null;

            // A null Agent.ShortCode likewise keeps AgentLink null until a value is loaded.
            Agent = new Agent();
            Agent.ShortCode = null;
            Agent.FirstName = null;
            Agent.LastName = null;
        }

        #endregion

        #region From Json

        /// <summary>
        /// Convert the json object to a RealEstate
        /// </summary>
        /// <param name="JsonObject">The json object</param>
        protected override void FromJson(JObject JsonObject)
        {
            // The base reads its own fields first. This method also needs every item group to
            // exist already, because it assigns into them without creating them.
            base.FromJson(JsonObject);

            // The JSON keys are dotted paths under "ralsaliocard". Stored documents use these
            // exact strings, so renaming a key stops existing records from filling that field.
            Property.ResidentialCommercial = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.residential_commercial");
            Property.Zoning = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.zoning");
            Property.Type = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.property_type");
            Property.Title = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.title");
            Property.Id = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.property_id");
            // Year-like and count-like values are read with JsonInt. Which value a missing or
            // non-numeric key produces depends on JsonUtil.
            Property.Built = JsonUtil.JsonInt(JsonObject, "ralsaliocard.property.built");
            Property.Material = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.material");
            // The JSON holds the sale type as an integer, which is converted to the enum.
            // SaleType.Unknown is passed as the fallback, matching the starting value set in
            // Initialise.
            Property.SaleType = (SaleType)JsonUtil.JsonEnumInt(JsonObject, "ralsaliocard.property.sale_type", typeof(SaleType), SaleType.Unknown);
            Property.GreenRating = JsonUtil.JsonInt(JsonObject, "ralsaliocard.property.green_rating");
            Property.Faces = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.property_faces");
            Property.MobileHomeMake = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.mobile_home_make");
            Property.MobileHomeType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.property.mobile_home_type");
            Property.MobileHomeYear = JsonUtil.JsonInt(JsonObject, "ralsaliocard.property.mobile_home_year");

            AddressExtra.Province = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.address_extra.province");
            AddressExtra.SchoolDistrict = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.address_extra.school_district");

            // The numeric keys map one to one onto the Rooms fields. Note that the key for
            // Carports is the singular "carport".
            Rooms.Bedrooms = JsonUtil.JsonInt(JsonObject, "ralsaliocard.rooms.bedrooms");
            Rooms.Bathrooms = JsonUtil.JsonInt(JsonObject, "ralsaliocard.rooms.bathrooms");
            Rooms.GarageSpaces = JsonUtil.JsonInt(JsonObject, "ralsaliocard.rooms.garage_spaces");
            Rooms.Carports = JsonUtil.JsonInt(JsonObject, "ralsaliocard.rooms.carport");
            Rooms.OpenCarSpaces = JsonUtil.JsonInt(JsonObject, "ralsaliocard.rooms.open_car_spaces");
            Rooms.SecuredParkingSpaces = JsonUtil.JsonInt(JsonObject, "ralsaliocard.rooms.secured_parking_spaces");
            // Room extras are read with JsonBoolean, so each field ends up in whatever state
            // JsonUtil returns for a present, missing or malformed flag.
            Rooms.RemoteGarageLock = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.rooms.remote_garage_lock");
            Rooms.Ensuite = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.rooms.ensuite");
            Rooms.Study = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.rooms.study");
            Rooms.Gym = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.rooms.gym");
            Rooms.Workshop = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.rooms.workshop");
            Rooms.Rumpus = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.rooms.rumpus");

            Land.Unit = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.land.unit");
            // The three sizes are read as integers, so any fractional size in the source can only
            // be held in whatever form JsonInt returns.
            Land.LandSize = JsonUtil.JsonInt(JsonObject, "ralsaliocard.land.land_size");
            Land.BuildingSize = JsonUtil.JsonInt(JsonObject, "ralsaliocard.land.building_size");
            Land.TotalSize = JsonUtil.JsonInt(JsonObject, "ralsaliocard.land.total_size");

            Price.Currency = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.price.currency");
            Price.UnderContract = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.price.under_contract");
            // The sale price and its low/high range are independent keys. Nothing here checks that
            // the low value is at most the high one, or that the price lies inside the range.
            Price.Sale.Price = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.sale.price");
            Price.Sale.PriceRangeLow = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.sale.price_range_low");
            Price.Sale.PriceRangeHigh = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.sale.price_range_high");
            // Open house dates are read with JsonDateTime. The matching duration is a separate
            // integer whose unit is not stated here.
            Price.Sale.OpenHouseDate = JsonUtil.JsonDateTime(JsonObject, "ralsaliocard.price.sale.openhouse_date");
            Price.Sale.OpenHouseDuration = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.sale.openhouse_duration");

            Price.Rent.Bond = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.rent.bond");
            Price.Rent.Price = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.rent.price");
            // The rent price and the lease term each pair a number with a time-length text. For
            // example, a Price of 450 means 450 per whatever period PriceTimeLength names. Reading
            // the number without its text loses that period.
            Price.Rent.PriceTimeLength = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.price.rent.price_time_length");
            Price.Rent.LeaseTerm = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.rent.lease_term");
            Price.Rent.LeaseTermTimeLength = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.price.rent.lease_term_time_length");
            Price.Rent.PriceRangeLow = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.rent.price_range_low");
            Price.Rent.PriceRangeHigh = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.rent.price_range_high");
            Price.Rent.OpenHouseDate = JsonUtil.JsonDateTime(JsonObject, "ralsaliocard.price.rent.openhouse_date");
            Price.Rent.OpenHouseDuration = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.rent.openhouse_duration");

            // The auction reads its reserve, its range and its date, the same pattern as sale and
            // rent but without any open house keys.
            Price.Auction.ReservePrice = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.auction.reserve_price");
            Price.Auction.PriceRangeLow = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.auction.price_range_low");
            Price.Auction.PriceRangeHigh = JsonUtil.JsonInt(JsonObject, "ralsaliocard.price.auction.price_range_high");
            Price.Auction.AuctionDate = JsonUtil.JsonDateTime(JsonObject, "ralsaliocard.price.auction.auction_date");

            Features.AlarmSystem = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.alarm_system");
            Features.Intercom = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.intercom");
            // Several keys drop the underscore that most keys use, such as "builtinwardrobes" and
            // "floorboards". They must be written exactly as shown to match stored records.
            Features.BuiltInWardrobes = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.builtinwardrobes");
            Features.FloorBoards = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.floorboards");

            Features.AboveGroundPool = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.abovegroundpool");
            Features.IndoorPool = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.indoorpool");
            Features.IngroundPool = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.ingroundpool");
            Features.OutdoorSpa = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.outdoor_spa");
            Features.IndoorSpa = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.indoor_spa");
            Features.TennisCourt = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.tennis_court");

            Features.Balcony = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.balcony");
            Features.Deck = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.deck");
            Features.CourtYard = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.courtyard");
            Features.OutdoorEntertainmentArea = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.outdoor_entertainment_area");
            // GardenShed uses the same boolean reader as the other features. The double space
            // before the call has no effect.
            Features.GardenShed =  JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.garden_shed");
            Features.Fenced = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.fenced");
            
            Features.SolarPanels = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.solar_panels");
            Features.SolarHotWater = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.solar_hot_water");
            Features.WaterTank = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.water_tank");
            Features.GreyWater = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.grey_water");
            Features.GreenAppliances = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.green_appliances");

            Features.CityViews = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.city_views");
            Features.DoubleGlazedWindows = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.double_glazed_windows");
            Features.Garden = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.garden");
            Features.SeparateDiningArea = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.separate_dining_area");
            Features.GreenWaterFixtures = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.green_water_fixtures");

            Features.WaterViews = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.features.water_views");
            // The sewer type is read as text, unlike the flags around it, and matches the text
            // field set up in Initialise.
            Features.SewerType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.features.sewer_type");

            CloseTo.Schools = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.schools");
            CloseTo.Railway = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.railway");
            CloseTo.ShoppingMall = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.shopping_mall");
            CloseTo.Parks = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.parks");
            CloseTo.CommunityFacilities = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.community_facilities");
            CloseTo.Entertainment = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.entertainment");
            CloseTo.Restaurants = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.restaurants");
            CloseTo.Recreation = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.recreation");
            CloseTo.Healthcare = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.healthcare");
            CloseTo.EmergencyServices = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.emergency_services");
            // "railwaylines" and "trashdumps" are spelled without underscores, while
            // "emergency_services" and "power_stations" keep theirs. Each key is matched
            // literally.
            CloseTo.RailwayLines = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.railwaylines");
            CloseTo.Airports = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.airports");
            CloseTo.PowerStations = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.power_stations");
            CloseTo.TrashDumps = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.trashdumps");
            CloseTo.Jails = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.jails");
            CloseTo.Cemeteries = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.cemeteries");
            CloseTo.EffluentPlant = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.close_to.effluent_plant");

            // "diningtable" and "dishwasher" are run together, while "washing_machine" is not. The
            // text keys for the appliance types all end in "_type".
            Furnishings.Lounge = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.furnishings.lounge");
            Furnishings.DiningTable = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.furnishings.diningtable");
            Furnishings.DishWasher = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.furnishings.dishwasher");
            Furnishings.DishWasherType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.furnishings.dishwasher_type");
            Furnishings.WashingMachine = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.furnishings.washing_machine");
            Furnishings.WashingMachineType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.furnishings.washing_machine_type");
            Furnishings.Television = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.furnishings.television");
            Furnishings.TelevisionType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.furnishings.television_type");
            Furnishings.Fridge = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.furnishings.fridge");
            Furnishings.FridgeType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.furnishings.fridge_type");

            HeatingCooling.DuctedHeating = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.ducted_heating");
            HeatingCooling.DuctedCooling = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.ducted_cooling");
            HeatingCooling.SplitSystemHeating = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.split_system_heating");
            HeatingCooling.HydronicHeating = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.hydronic_heating");
            HeatingCooling.SplitSystemAc = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.split_system_ac");
            HeatingCooling.AirConditioning = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.air_conditioning");
            // The gas heating key is "gasheating", unlike the underscored keys around it.
            HeatingCooling.GasHeating = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.gasheating");
            HeatingCooling.ReverseCycleAc = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.reverse_cycle_ac");
            HeatingCooling.EvaporativeCooling = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.evaporative_cooling");
            HeatingCooling.WoodHeating = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.wood_heating");
            HeatingCooling.WoodHeatingType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.heating_cooling.wood_heating_type");
            HeatingCooling.DuctedVacuum = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.heating_cooling.ducted_vacuum");

            // Water costs and rates are read as integers, in the same units as the currency field
            // of the price group.
            OtherData.WaterCosts = JsonUtil.JsonInt(JsonObject, "ralsaliocard.other_data.water_costs");
            OtherData.Rates = JsonUtil.JsonInt(JsonObject, "ralsaliocard.other_data.rates");
            OtherData.Broadband = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.other_data.broadband");
            OtherData.BroadbandType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.other_data.broadband_type");
            // The pay TV flag key is "paytv", while its type key is "paytv_type".
            OtherData.PayTv = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.other_data.paytv");
            OtherData.PayTvType = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.other_data.paytv_type");
            OtherData.PetRestrictions = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.other_data.pet_restrictions");

            // This short code feeds both AgencyLink and the Related list built below, so it is the
            // single source for the agency connection.
            BusinessDetails.ShortCode = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.business_details.shortcode");
            BusinessDetails.Title = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.business_details.title");

            // The agent's short code plays the same role for AgentLink and Related. The first and
            // last names are stored only as text.
            Agent.ShortCode = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.agent.shortcode");
            Agent.FirstName = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.agent.first_name");
            Agent.LastName = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.agent.last_name");

            // Related is cleared first so that loading JSON a second time into the same card
            // replaces the old codes instead of adding to them.
            Related.Clear();
            // The agency code is added before the agent code. Both are added just as they were
            // read, without the null-or-empty check that Link applies, so Related can hold blank
            // entries when a code is absent.
            Related.Add(BusinessDetails.ShortCode);
            Related.Add(Agent.ShortCode);
        }

        #endregion
    }
}
