/*
 * Builds the JSON document for a real estate card as a JObject with a single "ralsaliocard" root,
 * by filling nested anonymous objects from the card's properties and letting Newtonsoft's
 * JObject.FromObject serialise them. The method first works out the image-quality value, whose
 * form depends on the numeric schema version. It then calls the base class's ToJsonObject and
 * reuses the base output's "phone" and "address.mailing" tokens, so the base output must contain
 * them. Every other section is read directly from this card's sub-objects, so each of those
 * objects must be non-null when this runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ralsalio.Card.Items;
using Ralsalio.Web;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Card
{
    /// <summary>
    /// Real Estate Card
    /// </summary>
    public partial class RealEstate : Base
    {
        /// <summary>
        /// Returns the json representation for this card
        /// </summary>
        /// <returns>Json Object</returns>
        protected override JObject ToJsonObject()
        {
            // Declared as object so that it can hold either a lowercase string or an integer,
            // depending on the schema version. When ImageQuality is null it stays null and is
            // written as a JSON null under image_quality.
            object imageQuality = null;
            // Audit.SchemaVersion is parsed with the invariant culture, so a value like "1.4"
            // parses as one point four whatever the machine's culture. The parsed number
            // only chooses the image-quality format; the document itself carries
            // Audit.SchemaVersion as the original string.
            var schemaVersion = Double.Parse(Audit.SchemaVersion, CultureInfo.InvariantCulture);
            // The schema version has already been parsed by this point, so a missing or
            // non-numeric Audit.SchemaVersion makes Double.Parse throw even when ImageQuality is
            // null.
            if (ImageQuality != null)
            {
                // The default form is the lowercase name of the value. String.ToLower without
                // arguments uses the current culture's casing rules, unlike the invariant-culture
                // parse above.
                imageQuality = ImageQuality.ToString().ToLower();
                // Versions are compared as decimal numbers, not by their parts. For "1.3", 1.3 <
                // 1.4, so the integer from ToInt is used. For "1.4" or "2.0", the lowercase name
                // is kept. A string such as "1.10" parses as 1.1, so it also counts as below 1.4
                // and gets the integer.
                if (schemaVersion < 1.4)
                {
                    // Map image quality to deprecated integer value
                    imageQuality = ((ImageQuality) ImageQuality).ToInt();
                }
            }
            // The phones and social links are written by the base under the same keys
            JToken BaseJson = base.ToJsonObject()["ralsaliocard"];
            // Formats differ by field. creation_time goes through DateTimeUtil.ToIsoString.
            // Open-house and auction dates are written as "yyyy-MM-dd HH:mm:ss" with no zone.
            // card_expiry is date-only "yyyy-MM-dd". Each of these becomes null when its source is
            // null. The stub, own and preview flags are the strings "1" or "0", but displayad is
            // the number 1 or 0. sale_type is the enum's integer written as a string, for example
            // "2". ShortCode fills both shortcode and cardnum. Tags are joined with commas, so
            // ["pool","view"] gives "pool,view" and no tags gives "". The description keys "short"
            // and "long" are C# keywords, which is why they are added as JProperty entries rather
            // than written as plain anonymous member names.
            return
                JObject.FromObject(new
                {
                    ralsaliocard =
                        new
                        {
                            schemaversion = Audit.SchemaVersion,
                            creation_time = (Audit.JsonCreated == null) ? null : DateTimeUtil.ToIsoString((DateTime) Audit.JsonCreated),
                            cardversion = CardVersion.ToString(),
                            checksum = Checksum,
                            type = CardType,
                            shortcode = ShortCode,
                            cardnum = ShortCode,
                            cardid = CardId,
                            groupname = CardGroup,
                            preview = from Preview in PreviewList
                                          select Preview,
                           image_quality = imageQuality,
                            url = Url,
                            star =
                                new
                                {
                                    id = Star.Id,
                                    star_id = Star.StarId,
                                    friendly_name = Star.FriendlyName
                                },
                    property =
                        new
                        {
                            residential_commercial = Property.ResidentialCommercial,
                            zoning = Property.Zoning,
                            property_type = Property.Type,
                            title = Property.Title,
                            property_id = Property.Id,
                            built = Property.Built,
                            material = Property.Material,
                            sale_type = ((int) Property.SaleType).ToString(),   
                            green_rating = Property.GreenRating,
                            property_faces = Property.Faces,
                            mobile_home_make = Property.MobileHomeMake,
                            mobile_home_type = Property.MobileHomeType,
                            mobile_home_year = Property.MobileHomeYear
                        },
                    address =
                        new
                        {
                            address =
                                new
                                {
                                    address_1 = Address.Address1,
                                    address_2 = Address.Address2,
                                    city = Address.City,
                                    state = Address.State,
                                    zip = Address.Zip,
                                    country = Address.Country
                                },
                            mailing = BaseJson["address"]["mailing"]
                        },
                            address_extra =
                                new
                                {
                                    province = AddressExtra.Province,
                                    school_district = AddressExtra.SchoolDistrict
                                },
                            geodata =
                                new
                                {
                                    latitude = GeoCode.Latitude,
                                    longitude = GeoCode.Longitude
                                },
                    phone = BaseJson["phone"],
                    social = SocialLinks.ToJsonObject(),
                    rooms =
                        new
                        {
                            bedrooms = Rooms.Bedrooms,
                            bathrooms = Rooms.Bathrooms,
                            garage_spaces = Rooms.GarageSpaces,
                            carport = Rooms.Carports,
                            open_car_spaces = Rooms.OpenCarSpaces,
                            secured_parking_spaces = Rooms.SecuredParkingSpaces,
                            remote_garage_lock = Rooms.RemoteGarageLock,
                            ensuite = Rooms.Ensuite,
                            study = Rooms.Study,
                            gym = Rooms.Gym,
                            workshop = Rooms.Workshop,
                            rumpus = Rooms.Rumpus
                        },
                    land =
                        new
                        {
                            unit = Land.Unit,
                            land_size = Land.LandSize,
                            building_size = Land.BuildingSize,
                            total_size = Land.TotalSize
                        },
                    price =
                        new
                        {
                            currency = Price.Currency,
                            under_contract = Price.UnderContract,
                            sale =
                                new
                                {
                                    price = Price.Sale.Price,
                                    price_range_low = Price.Sale.PriceRangeLow,
                                    price_range_high = Price.Sale.PriceRangeHigh,
                                    openhouse_date = Price.Sale.OpenHouseDate == null ? null : ((DateTime)Price.Sale.OpenHouseDate).ToString("yyyy-MM-dd HH:mm:ss"),
                                    openhouse_duration = Price.Sale.OpenHouseDuration
                                },
                            rent =
                                new
                                {
                                    bond = Price.Rent.Bond,
                                    price = Price.Rent.Price,
                                    price_time_length = Price.Rent.PriceTimeLength,
                                    lease_term = Price.Rent.LeaseTerm,
                                    lease_term_time_length = Price.Rent.LeaseTermTimeLength,
                                    price_range_low = Price.Rent.PriceRangeLow,
                                    price_range_high = Price.Rent.PriceRangeHigh,
                                    openhouse_date = Price.Rent.OpenHouseDate == null ? null : ((DateTime)Price.Rent.OpenHouseDate).ToString("yyyy-MM-dd HH:mm:ss"),
                                    openhouse_duration = Price.Rent.OpenHouseDuration
                                },
                            auction =
                                new
                                {
                                    reserve_price = Price.Auction.ReservePrice,
                                    price_range_low = Price.Auction.PriceRangeLow,
                                    price_range_high = Price.Auction.PriceRangeHigh,
                                    auction_date = Price.Auction.AuctionDate == null ? null : ((DateTime)Price.Auction.AuctionDate).ToString("yyyy-MM-dd HH:mm:ss")
                                }
                        },
                    features =
                        new
                        {
                            alarm_system = Features.AlarmSystem,
                            intercom = Features.Intercom,
                            builtinwardrobes = Features.BuiltInWardrobes,
                            floorboards = Features.FloorBoards,
                            abovegroundpool = Features.AboveGroundPool,
                            indoorpool = Features.IndoorPool,
                            ingroundpool = Features.IngroundPool,
                            outdoor_spa = Features.OutdoorSpa,
                            indoor_spa = Features.IndoorSpa,
                            tennis_court = Features.TennisCourt,
                            balcony = Features.Balcony,
                            deck = Features.Deck,
                            courtyard = Features.CourtYard,
                            outdoor_entertainment_area = Features.OutdoorEntertainmentArea,
                            garden_shed = Features.GardenShed,
                            fenced = Features.Fenced,
                            solar_panels = Features.SolarPanels,
                            solar_hot_water = Features.SolarHotWater,
                            water_tank = Features.WaterTank,
                            grey_water = Features.GreyWater,
                            green_appliances = Features.GreenAppliances,
                            city_views = Features.CityViews,
                            double_glazed_windows = Features.DoubleGlazedWindows,
                            garden = Features.Garden,
                            separate_dining_area = Features.SeparateDiningArea,
                            green_water_fixtures = Features.GreenWaterFixtures,
                            water_views = Features.WaterViews,
                            sewer_type = Features.SewerType,
                        },
                    close_to =
                        new
                        {
                            schools = CloseTo.Schools,
                            railway = CloseTo.Railway,
                            shopping_mall = CloseTo.ShoppingMall,
                            parks = CloseTo.Parks,
                            community_facilities = CloseTo.CommunityFacilities,
                            entertainment = CloseTo.Entertainment,
                            restaurants = CloseTo.Restaurants,
                            recreation = CloseTo.Recreation,
                            healthcare = CloseTo.Healthcare,
                            emergency_services = CloseTo.EmergencyServices,
                            railwaylines = CloseTo.RailwayLines,
                            airports = CloseTo.Airports,
                            power_stations = CloseTo.PowerStations,
                            trashdumps = CloseTo.TrashDumps,
                            jails = CloseTo.Jails,
                            cemeteries = CloseTo.Cemeteries,
                            effluent_plant = CloseTo.EffluentPlant
                        },
                    furnishings = new
                    {
                        dishwasher = Furnishings.DishWasher,
                        dishwasher_type = Furnishings.DishWasherType,
                        diningtable = Furnishings.DiningTable,
                        lounge = Furnishings.Lounge,
                        washing_machine = Furnishings.WashingMachine,
                        washing_machine_type = Furnishings.WashingMachineType,
                        television = Furnishings.Television,
                        television_type = Furnishings.TelevisionType,
                        fridge = Furnishings.Fridge,
                        fridge_type = Furnishings.FridgeType
                    },
                    heating_cooling = new
                    {
                        ducted_heating = HeatingCooling.DuctedHeating,
                        ducted_cooling = HeatingCooling.DuctedCooling,
                        split_system_heating = HeatingCooling.SplitSystemHeating,
                        hydronic_heating = HeatingCooling.HydronicHeating,
                        split_system_ac = HeatingCooling.SplitSystemAc,
                        air_conditioning = HeatingCooling.AirConditioning,
                        gasheating = HeatingCooling.GasHeating,
                        reverse_cycle_ac = HeatingCooling.ReverseCycleAc,
                        evaporative_cooling = HeatingCooling.EvaporativeCooling,
                        wood_heating = HeatingCooling.WoodHeating,
                        wood_heating_type = HeatingCooling.WoodHeatingType,
                        ducted_vacuum = HeatingCooling.DuctedVacuum
                    },
                    other_data = new
                    {
                        water_costs = OtherData.WaterCosts,
                        rates = OtherData.Rates,
                        broadband = OtherData.Broadband,
                        broadband_type = OtherData.BroadbandType,
                        paytv = OtherData.PayTv,
                        paytv_type = OtherData.PayTvType,
                        pet_restrictions = OtherData.PetRestrictions
                    },
                    description = new JObject(
                             new JProperty("short", DescriptionShort), new JProperty("long", DescriptionLong)
                        ),
                        stubcard = (Audit.IsStub ? "1" : "0"),
                        owncard = (Audit.IsOwned ? "1" : "0"),
                        previewcard = (Audit.IsPreview ? "1" : "0"),
                        card_expiry = Audit.Expiry == null ? null : Audit.Expiry.Value.ToString("yyyy-MM-dd"),
                        tags = String.Join(",", Tags.ToArray()),
                        listcategory = ListCategories,
                        thumbnail = Thumbnail == null ? null : Thumbnail.Source,
                        images = from Image in OriginalImages
                                 select
                                     new
                                     {
                                         // Each original image becomes one object in the images
                                         // array, in the order OriginalImages yields them. Its
                                         // title keeps just Image.Title when Description is null
                                         // or empty. Otherwise it joins the two with a newline, so
                                         // Title "Kitchen" and Description "Renovated" give
                                         // "Kitchen\nRenovated". The QR code entries further down
                                         // follow the same null handling as the thumbnail: a
                                         // missing image object yields a null value under its key,
                                         // not a missing key. The dictionaries are serialised as
                                         // JSON objects keyed by their string keys.
                                         shortcode = Image.Related,
                                         image = Image.Source,
                                         title = string.IsNullOrEmpty(Image.Description) ? Image.Title : String.Format("{0}\n{1}", Image.Title, Image.Description),
                                         product_link = Image.ProductLink,
                                         type = Image.Orientation,
                                         checksum = Image.Checksum,
                                         ad_shortcode = Image.Ad
                                     },
                        cover_image = CoverImage1Index,
                        cover_image_2 = CoverImage2Index,
                    business_details = new
                    {
                        shortcode = BusinessDetails.ShortCode,
                        title = BusinessDetails.Title
                    },
                    agent = new
                    {
                        shortcode = Agent.ShortCode,
                        first_name = Agent.FirstName,
                        last_name = Agent.LastName
                    },
                    displayad = Audit.DisplayAds ? 1 : 0,
                    aqrcode = new Dictionary<string, string>
                                 {
                                     { "normal", QrCode.Normal == null ? null : QrCode.Normal.Source },
                                     { "plain", QrCode.Plain == null ? null : QrCode.Plain.Source },
                                     { "mini", QrCode.Mini == null ? null : QrCode.Mini.Source }
                                 },
                    bingmaps = new Dictionary<string, string>
                                 {
                                     { "default", BingMaps.Default },
                                     { "marker", BingMaps.Marker },
                                     { "tick", BingMaps.Tick },
                                     { "frontofcard", BingMaps.FrontOfCard },
                                     { "logo", BingMaps.Logo }
                                 }
                        }
                });
        }
    }
}
