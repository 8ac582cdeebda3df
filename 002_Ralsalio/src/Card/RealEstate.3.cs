using System;
using System.Collections.Generic;
using System.Linq;
using Ralsalio.Card.Items;
using Ralsalio.Web;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Card
{
    /// <summary>
    /// Real Estate Card
    /// </summary>
    public class RealEstate : Base
    {
        /// <summary>
        /// These sections are read directly when the JSON is built and are not checked for null
        /// there, so a card must have every one of them assigned before it is serialized.
        /// </summary>
        public Property Property { get; set; }
        public AddressExtra AddressExtra { get; set; }
        public Rooms Rooms { get; set; }
        public Land Land { get; set; }
        public Price Price { get; set; }
        public Features Features { get; set; }
        public CloseTo CloseTo { get; set; }
        public Furnishings Furnishings { get; set; }
        public HeatingCooling HeatingCooling { get; set; }
        public OtherData OtherData { get; set; }
        public BusinessDetails BusinessDetails { get; set; }
        public Agent Agent { get; set; }

        /// <summary>
        /// Returns the json representation for this card
        /// </summary>
        /// <returns>Json Object</returns>
        protected override JObject ToJsonObject()
        {
            // This stays null when the card has no image quality, so Card.ImageQuality is emitted
            // as null rather than left out.
            object imageQuality = null;
            // Audit.SchemaVersion is parsed with the current culture, so a value like "1.4" only
            // parses as one point four where the decimal separator is a dot. The parsed number
            // only chooses the image-quality format; the document itself carries
            // Audit.SchemaVersion as the original string.
            var schemaVersion = Double.Parse(Audit.SchemaVersion);
            if (ImageQuality != null)
            {
                // From schema 1.4 onward the quality goes out as the lower-cased enum name, e.g. a
                // value named High becomes "high". The variable is typed object because below 1.4
                // it is replaced by the integer from ToInt(), so the same JSON key holds a string
                // or a number depending on the schema. When ImageQuality is null the key is
                // written with a null value.
                imageQuality = ImageQuality.ToString().ToLower();
                if (schemaVersion < 1.4)
                {
                    // Map image quality to deprecated integer value
                    imageQuality = ((ImageQuality) ImageQuality).ToInt();
                }
            }
            return
                JObject.FromObject(new
                {
                    Version =
                        new
                        {
                            Schema = Audit.SchemaVersion,
                            Json = (Audit.JsonCreated == null) ? null : DateTimeUtil.ToIsoString((DateTime) Audit.JsonCreated),
                            Card = CardVersion.ToString(),
                            Checksum
                        },
                    Card =
                        new
                        {
                            Type = CardType,
                            ShortCode,
                            SellerCode = ShortCode,
                            CardId,
                            CardGroup,
                            PreviewList = from Preview in PreviewList
                                          select Preview,
                           ImageQuality = imageQuality,
                            Url,
                       },
                    Attachment =
                        new
                        {
                            Star =
                                new
                                {
                                    Id = Star.Id,
                                    StarId = Star.StarId,
                                    FriendlyName = Star.FriendlyName
                                }
                        },
                    Property =
                        new
                        {
                            ResidentialCommercial = Property.ResidentialCommercial,
                            Zoning = Property.Zoning,
                            Type = Property.Type,
                            Title = Property.Title,
                            Id = Property.Id,
                            Built = Property.Built,
                            Material = Property.Material,
                            SaleType = ((int) Property.SaleType).ToString(),   
                            GreenRating = Property.GreenRating,
                            Faces = Property.Faces,
                            MobileHomeMake = Property.MobileHomeMake,
                            MobileHomeType = Property.MobileHomeType,
                            MobileHomeYear = Property.MobileHomeYear
                        },
                    Address =
                        new
                        {
                            Address =
                                new
                                {
                                    Address.Address1,
                                    Address.Address2,
                                    Address.City,
                                    Address.State,
                                    Address.Zip,
                                    Address.Country
                                },
                            AddressExtra =
                                new
                                {
                                    Province = AddressExtra.Province,
                                    SchoolDistrict = AddressExtra.SchoolDistrict
                                },
                            GeoCode =
                                new
                                {
                                    Latitude = GeoCode.Latitude,
                                    Longitude = GeoCode.Longitude
                                },
                        },
                    Rooms =
                        new
                        {
                            Bedrooms = Rooms.Bedrooms,
                            Bathrooms = Rooms.Bathrooms,
                            GarageSpaces = Rooms.GarageSpaces,
                            Carports = Rooms.Carports,
                            OpenCarSpaces = Rooms.OpenCarSpaces,
                            SecuredParkingSpaces = Rooms.SecuredParkingSpaces,
                            RemoteGarageLock = Rooms.RemoteGarageLock,
                            Ensuite = Rooms.Ensuite,
                            Study = Rooms.Study,
                            Gym = Rooms.Gym,
                            Workshop = Rooms.Workshop,
                            Rumpus = Rooms.Rumpus
                        },
                    Land =
                        new
                        {
                            Unit = Land.Unit,
                            LandSize = Land.LandSize,
                            BuildingSize = Land.BuildingSize,
                            TotalSize = Land.TotalSize
                        },
                    Price =
                        new
                        {
                            Currency = Price.Currency,
                            UnderContract = Price.UnderContract,
                            Sale =
                                new
                                {
                                    Price = Price.Sale.Price,
                                    PriceRangeLow = Price.Sale.PriceRangeLow,
                                    PriceRangeHigh = Price.Sale.PriceRangeHigh,
                                    OpenHouseDate = Price.Sale.OpenHouseDate == null ? null : ((DateTime)Price.Sale.OpenHouseDate).ToString("yyyy-MM-dd HH:mm:ss"),
                                    OpenHouseDuration = Price.Sale.OpenHouseDuration
                                },
                            Rent =
                                new
                                {
                                    Bond = Price.Rent.Bond,
                                    Price = Price.Rent.Price,
                                    PriceTimeLength = Price.Rent.PriceTimeLength,
                                    LeaseTerm = Price.Rent.LeaseTerm,
                                    LeaseTermTimeLength = Price.Rent.LeaseTermTimeLength,
                                    PriceRangeLow = Price.Rent.PriceRangeLow,
                                    PriceRangeHigh = Price.Rent.PriceRangeHigh,
                                    OpenHouseDate = Price.Rent.OpenHouseDate == null ? null : ((DateTime)Price.Rent.OpenHouseDate).ToString("yyyy-MM-dd HH:mm:ss"),
                                    OpenHouseDuration = Price.Rent.OpenHouseDuration
                                },
                            Auction =
                                new
                                {
                                    ReservePrice = Price.Auction.ReservePrice,
                                    PriceRangeLow = Price.Auction.PriceRangeLow,
                                    PriceRangeHigh = Price.Auction.PriceRangeHigh,
                                    AuctionDate = Price.Auction.AuctionDate == null ? null : ((DateTime)Price.Auction.AuctionDate).ToString("yyyy-MM-dd HH:mm:ss")
                                }
                        },
                    Feature =
                        new
                        {
                            Features.AlarmSystem,
                            Features.Intercom,
                            Features.BuiltInWardrobes,
                            Features.FloorBoards,
                            Features.AboveGroundPool,
                            Features.IndoorPool,
                            Features.IngroundPool,
                            Features.OutdoorSpa,
                            Features.IndoorSpa,
                            Features.TennisCourt,
                            Features.Balcony,
                            Features.Deck,
                            Features.CourtYard,
                            Features.OutdoorEntertainmentArea,
                            Features.GardenShed,
                            Features.Fenced,
                            Features.SolarPanels,
                            Features.SolarHotWater,
                            Features.WaterTank,
                            Features.GreyWater,
                            Features.GreenAppliances,
                            Features.CityViews,
                            Features.DoubleGlazedWindows,
                            Features.Garden,
                            Features.SeparateDiningArea,
                            Features.GreenWaterFixtures,
                            Features.WaterViews,
                            Features.SewerType,
                        },
                    CloseTo =
                        new
                        {
                            CloseTo.Schools,
                            CloseTo.Railway,
                            CloseTo.ShoppingMall,
                            CloseTo.Parks,
                            CloseTo.CommunityFacilities,
                            CloseTo.Entertainment,
                            CloseTo.Restaurants,
                            CloseTo.Recreation,
                            CloseTo.Healthcare,
                            CloseTo.EmergencyServices,
                            CloseTo.RailwayLines,
                            CloseTo.Airports,
                            CloseTo.PowerStations,
                            CloseTo.TrashDumps,
                            CloseTo.Jails,
                            CloseTo.Cemeteries,
                            CloseTo.EffluentPlant
                        },
                    Furnishings = new
                    {
                        Furnishings.DishWasher,
                        Furnishings.DishWasherType,
                        Furnishings.DiningTable,
                        Furnishings.Lounge,
                        Furnishings.WashingMachine,
                        Furnishings.WashingMachineType,
                        Furnishings.Television,
                        Furnishings.TelevisionType,
                        Furnishings.Fridge,
                        Furnishings.FridgeType
                    },
                    HeatingCooling = new
                    {
                        HeatingCooling.DuctedHeating,
                        HeatingCooling.DuctedCooling,
                        HeatingCooling.SplitSystemHeating,
                        HeatingCooling.HydronicHeating,
                        HeatingCooling.SplitSystemAc,
                        HeatingCooling.AirConditioning,
                        HeatingCooling.GasHeating,
                        HeatingCooling.ReverseCycleAc,
                        HeatingCooling.EvaporativeCooling,
                        HeatingCooling.WoodHeating,
                        HeatingCooling.WoodHeatingType,
                        HeatingCooling.DuctedVacuum
                    },
                    OtherData = new
                    {
                        OtherData.WaterCosts,
                        OtherData.Rates,
                        OtherData.Broadband,
                        OtherData.BroadbandType,
                        OtherData.PayTv,
                        OtherData.PayTvType,
                        OtherData.PetRestrictions
                    },
                    Description = new JObject(
                             new JProperty("short", DescriptionShort), new JProperty("long", DescriptionLong)
                        ),
                    Audit = new
                    {
                        Stub = (Audit.IsStub ? "1" : "0"),
                        Owned = (Audit.IsOwned ? "1" : "0"),
                        Preview = (Audit.IsPreview ? "1" : "0"),
                        Expiry = Audit.Expiry == null ? null : Audit.Expiry.Value.ToString("yyyy-MM-dd HH:mm:ss")
                    },
                    Keywords = new
                    {
                        Tags = String.Join(",", Tags.ToArray()),
                        Categories = ListCategories,
                        Thumbnail = Thumbnail == null ? null : Thumbnail.Source,
                        Images = from Image in OriginalImages
                                 select
                                     new
                                     {
                                         // The images come from OriginalImages in list order, so
                                         // CoverImage1Index and CoverImage2Index below are taken
                                         // to refer to positions in this same sequence.
                                         Related = Image.Related,
                                         Source = Image.Source,
                                         Caption = string.IsNullOrEmpty(Image.Description) ? Image.Title : String.Format("{0}\n{1}", Image.Title, Image.Description),
                                         ProductLink = Image.ProductLink,
                                         Orientation = Image.Orientation,
                                         Checksum = Image.Checksum,
                                         Ad = Image.Ad
                                     },
                        CoverImage1Index,
                        CoverImage2Index
                    },
                    BusinessDetails = new
                    {
                        ShortCode = BusinessDetails.ShortCode,
                        Title = BusinessDetails.Title
                    },
                    Agent = new
                    {
                        ShortCode = Agent.ShortCode,
                        FirstName = Agent.FirstName,
                        LastName = Agent.LastName
                    },
                    DisplayAds = Audit.DisplayAds ? 1 : 0,
                    QrCode = new Dictionary<string, string>
                                 {
                                     { "normal", QrCode.Normal == null ? null : QrCode.Normal.Source },
                                     { "plain", QrCode.Plain == null ? null : QrCode.Plain.Source },
                                     { "mini", QrCode.Mini == null ? null : QrCode.Mini.Source }
                                 },
                    BingMaps = new Dictionary<string, string>
                                 {
                                     { "default", BingMaps.Default },
                                     { "marker", BingMaps.Marker },
                                     { "tick", BingMaps.Tick },
                                     { "frontofcard", BingMaps.FrontOfCard },
                                     { "logo", BingMaps.Logo }
                                 }
                });
        }
    }
}
