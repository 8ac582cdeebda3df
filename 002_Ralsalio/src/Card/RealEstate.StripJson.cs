/*
 * Removes from a card's JSON tree each property whose matching model value is unset, so the output
 * carries only filled fields. StripJson lets the base class strip first, then walks the groups
 * under ralsaliocard in a fixed order: property, address_extra, rooms, land, price, features,
 * close_to, furnishings, heating_cooling, other_data, business_details and agent. Within each
 * group it first removes the leaf keys whose model field is null, then removes the whole group key
 * when every field of that group is null. The JObject is edited in place and nothing is returned,
 * so the caller sees the changes on the object it passed in.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Card
{
    public partial class RealEstate : Base
    {
        #region "JSON Stripping"

        /// <summary>
        /// Takes the JObject built from this card and edits it in place. Each removal looks up a
        /// value by its dotted path, steps to its Parent, which is the JProperty holding the key
        /// and value, and calls Remove on it, so both the key and its value leave the enclosing
        /// object. A key that holds a JSON null still resolves to a token, but a path that finds
        /// nothing makes SelectToken return null and the Parent access throw. Every key tested here
        /// must therefore exist in the tree when the method runs.
        /// </summary>
        protected override void StripJson(JObject JsonObject)
        {
            // The base class strips its own fields first. The paths below are all under
            // ralsaliocard, so the base class must leave that root and these groups in place, or
            // the lookups below throw.
            base.StripJson(JsonObject);

            // The model field drives each decision, not the JSON value. For example, if
            // ResidentialCommercial is null the residential_commercial key is dropped from
            // ralsaliocard.property, while zoning and the other keys stay until their own tests
            // run.
            if (Property.ResidentialCommercial == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.residential_commercial").Parent).Remove();

            if (Property.Zoning == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.zoning").Parent).Remove();

            if (Property.Type == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.property_type").Parent).Remove();

            if (Property.Title == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.title").Parent).Remove();

            if (Property.Id == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.property_id").Parent).Remove();

            if (Property.Built == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.built").Parent).Remove();

            if (Property.Material == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.material").Parent).Remove();

            // SaleType is tested against SaleType.Unknown instead of null, so the sale_type key is
            // dropped only for that one enum member. Any other member keeps the key.
            if (Property.SaleType == SaleType.Unknown)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.sale_type").Parent).Remove();

            if (Property.GreenRating == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.green_rating").Parent).Remove();

            if (Property.Faces == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.property_faces").Parent).Remove();

            if (Property.MobileHomeMake == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.mobile_home_make").Parent).Remove();

            if (Property.MobileHomeType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.mobile_home_type").Parent).Remove();

            if (Property.MobileHomeYear == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property.mobile_home_year").Parent).Remove();

            // The group test repeats all thirteen leaf conditions from above and reads the model,
            // not the JSON. A field added to this group therefore needs both a leaf removal and a
            // new term here, or the property object can be removed while it still holds a value.
            // The test runs after the leaf removals; reversing that order would remove
            // ralsaliocard.property first and make the leaf lookups fail on a missing path.
            if (Property.ResidentialCommercial == null &&
                Property.Zoning == null &&
                Property.Type == null &&
                Property.Title == null &&
                Property.Id == null &&
                Property.Built == null &&
                Property.Material == null &&
                Property.SaleType == SaleType.Unknown &&
                Property.GreenRating == null &&
                Property.Faces == null &&
                Property.MobileHomeMake == null &&
                Property.MobileHomeType == null &&
                Property.MobileHomeYear == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.property").Parent).Remove();


            // address_extra has only two fields, Province and SchoolDistrict, and follows the same
            // leaf-then-group order as property.
            if (AddressExtra.Province == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.address_extra.province").Parent).Remove();

            if (AddressExtra.SchoolDistrict == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.address_extra.school_district").Parent).Remove();

            // If either Province or SchoolDistrict is set, address_extra stays and holds only that
            // key. With both null the group key is dropped, so no empty object is left behind.
            if (AddressExtra.Province == null &&
                AddressExtra.SchoolDistrict == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.address_extra").Parent).Remove();



            // The rooms leaves are tested one by one, each against its own model field. A card
            // with Bedrooms set and everything else null keeps rooms holding only the bedrooms
            // key.
            if (Rooms.Bedrooms == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.bedrooms").Parent).Remove();

            if (Rooms.Bathrooms == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.bathrooms").Parent).Remove();

            if (Rooms.GarageSpaces == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.garage_spaces").Parent).Remove();

            // The path uses the key carport while the model field is Carports. The lookup only
            // succeeds if the serialized key matches this string exactly.
            if (Rooms.Carports == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.carport").Parent).Remove();

            if (Rooms.OpenCarSpaces == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.open_car_spaces").Parent).Remove();

            if (Rooms.SecuredParkingSpaces == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.secured_parking_spaces").Parent).Remove();

            if (Rooms.RemoteGarageLock == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.remote_garage_lock").Parent).Remove();

            if (Rooms.Ensuite == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.ensuite").Parent).Remove();

            if (Rooms.Study == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.study").Parent).Remove();

            if (Rooms.Gym == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.gym").Parent).Remove();

            if (Rooms.Workshop == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.workshop").Parent).Remove();

            if (Rooms.Rumpus == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms.rumpus").Parent).Remove();

            // All twelve rooms fields must be null for the rooms group to go. One set field, such
            // as Gym, keeps the group with just that key.
            if (Rooms.Bedrooms == null &&
                Rooms.Bathrooms == null &&
                Rooms.GarageSpaces == null &&
                Rooms.Carports == null &&
                Rooms.OpenCarSpaces == null &&
                Rooms.SecuredParkingSpaces == null &&
                Rooms.RemoteGarageLock == null &&
                Rooms.Ensuite == null &&
                Rooms.Study == null &&
                Rooms.Gym == null &&
                Rooms.Workshop == null &&
                Rooms.Rumpus == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.rooms").Parent).Remove();



            // land carries a Unit alongside three sizes. Unit is tested on its own, so a card with
            // a unit but no sizes keeps land holding only unit.
            if (Land.Unit == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.land.unit").Parent).Remove();

            if (Land.LandSize == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.land.land_size").Parent).Remove();

            if (Land.BuildingSize == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.land.building_size").Parent).Remove();

            if (Land.TotalSize == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.land.total_size").Parent).Remove();

            // Four land fields decide the group. With LandSize set and the rest null, unit,
            // building_size and total_size are already gone and land stays with land_size alone.
            if (Land.Unit == null &&
                Land.LandSize == null &&
                Land.BuildingSize == null &&
                Land.TotalSize == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.land").Parent).Remove();



            // price is nested two levels deep: its own currency and under_contract keys plus the
            // sale, rent and auction sub-objects. Each sub-object is stripped leaf by leaf before
            // it is tested, and price itself is tested last.
            if (Price.Currency == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.currency").Parent).Remove();

            if (Price.UnderContract == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.under_contract").Parent).Remove();

            // The sale leaves sit under ralsaliocard.price.sale, one level deeper than the other
            // groups, and are removed before the sale object itself is tested.
            if (Price.Sale.Price == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.sale.price").Parent).Remove();

            if (Price.Sale.PriceRangeLow == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.sale.price_range_low").Parent).Remove();

            if (Price.Sale.PriceRangeHigh == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.sale.price_range_high").Parent).Remove();

            if (Price.Sale.OpenHouseDate == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.sale.openhouse_date").Parent).Remove();

            if (Price.Sale.OpenHouseDuration == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.sale.openhouse_duration").Parent).Remove();

            // Five sale fields decide the sale sub-object. The test reads the model, so an open
            // house date alone keeps sale holding just openhouse_date.
            if (Price.Sale.Price == null &&
                Price.Sale.PriceRangeLow == null &&
                Price.Sale.PriceRangeHigh == null &&
                Price.Sale.OpenHouseDate == null &&
                Price.Sale.OpenHouseDuration == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.sale").Parent).Remove();

            // Rent has nine leaves, and amounts and their time lengths are separate keys. A set
            // Price with a null PriceTimeLength keeps price and drops price_time_length.
            if (Price.Rent.Bond == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.bond").Parent).Remove();

            if (Price.Rent.Price == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.price").Parent).Remove();

            if (Price.Rent.PriceTimeLength == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.price_time_length").Parent).Remove();

            if (Price.Rent.LeaseTerm == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.lease_term").Parent).Remove();

            if (Price.Rent.LeaseTermTimeLength == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.lease_term_time_length").Parent).Remove();

            if (Price.Rent.PriceRangeLow == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.price_range_low").Parent).Remove();

            if (Price.Rent.PriceRangeHigh == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.price_range_high").Parent).Remove();

            if (Price.Rent.OpenHouseDate == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.openhouse_date").Parent).Remove();

            if (Price.Rent.OpenHouseDuration == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent.openhouse_duration").Parent).Remove();

            // The rent test follows the same rule. All nine rent fields must be null for
            // ralsaliocard.price.rent to be removed, so one set field such as Bond keeps the rent
            // group.
            if (Price.Rent.Bond == null &&
                Price.Rent.Price == null &&
                Price.Rent.PriceTimeLength == null &&
                Price.Rent.LeaseTerm == null &&
                Price.Rent.LeaseTermTimeLength == null &&
                Price.Rent.PriceRangeLow == null &&
                Price.Rent.PriceRangeHigh == null &&
                Price.Rent.OpenHouseDate == null &&
                Price.Rent.OpenHouseDuration == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.rent").Parent).Remove();

            // Auction leaves are stripped the same way under ralsaliocard.price.auction, before
            // the auction object itself is tested.
            if (Price.Auction.ReservePrice == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.auction.reserve_price").Parent).Remove();

            if (Price.Auction.PriceRangeLow == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.auction.price_range_low").Parent).Remove();

            if (Price.Auction.PriceRangeHigh == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.auction.price_range_high").Parent).Remove();

            if (Price.Auction.AuctionDate == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.auction.auction_date").Parent).Remove();

            // With all four auction fields null, the auction sub-object goes. The JSON test for
            // price below relies on this removal having run.
            if (Price.Auction.ReservePrice == null &&
                Price.Auction.PriceRangeLow == null &&
                Price.Auction.PriceRangeHigh == null &&
                Price.Auction.AuctionDate == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price.auction").Parent).Remove();

            // Unlike the other group tests, this one checks the sub-objects by looking in the JSON
            // rather than at the model. SelectToken returns null once sale, rent or auction has
            // been removed above, so this test must run after those three removals. Example: with
            // only Rent.Bond set, sale and auction are removed and rent keeps bond. The lookup for
            // rent is then non-null, so price stays holding rent alone. Currency and UnderContract
            // are still read from the model.
            if (Price.Currency == null &&
                Price.UnderContract == null &&
                JsonObject.SelectToken("ralsaliocard.price.sale") == null &&
                JsonObject.SelectToken("ralsaliocard.price.rent") == null &&
                JsonObject.SelectToken("ralsaliocard.price.auction") == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.price").Parent).Remove();



            // features is the largest group, and each of its leaves is a single key with its own
            // null test. The path spellings mix underscored and run-together forms, such as
            // builtinwardrobes and outdoor_spa, and each must match the serialized key exactly.
            if (Features.AlarmSystem == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.alarm_system").Parent).Remove();

            if (Features.Intercom == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.intercom").Parent).Remove();

            if (Features.BuiltInWardrobes == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.builtinwardrobes").Parent).Remove();

            if (Features.FloorBoards == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.floorboards").Parent).Remove();

            if (Features.AboveGroundPool == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.abovegroundpool").Parent).Remove();

            if (Features.IndoorPool == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.indoorpool").Parent).Remove();

            if (Features.IngroundPool == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.ingroundpool").Parent).Remove();

            if (Features.OutdoorSpa == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.outdoor_spa").Parent).Remove();

            if (Features.IndoorSpa == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.indoor_spa").Parent).Remove();

            if (Features.TennisCourt == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.tennis_court").Parent).Remove();

            if (Features.Balcony == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.balcony").Parent).Remove();

            if (Features.Deck == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.deck").Parent).Remove();

            if (Features.CourtYard == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.courtyard").Parent).Remove();

            if (Features.OutdoorEntertainmentArea == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.outdoor_entertainment_area").Parent).Remove();

            if (Features.GardenShed == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.garden_shed").Parent).Remove();

            if (Features.Fenced == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.fenced").Parent).Remove();

            if (Features.SolarPanels == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.solar_panels").Parent).Remove();

            if (Features.SolarHotWater == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.solar_hot_water").Parent).Remove();

            if (Features.WaterTank == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.water_tank").Parent).Remove();

            if (Features.GreyWater == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.grey_water").Parent).Remove();

            if (Features.GreenAppliances == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.green_appliances").Parent).Remove();

            if (Features.CityViews == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.city_views").Parent).Remove();

            if (Features.DoubleGlazedWindows == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.double_glazed_windows").Parent).Remove();

            if (Features.Garden == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.garden").Parent).Remove();

            if (Features.SeparateDiningArea == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.separate_dining_area").Parent).Remove();

            if (Features.GreenWaterFixtures == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.green_water_fixtures").Parent).Remove();

            if (Features.WaterViews == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.water_views").Parent).Remove();

            // SewerType is the last features leaf and also the last term of the group test below.
            if (Features.SewerType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features.sewer_type").Parent).Remove();

            // All twenty-eight features fields must be null to drop the group. Keep this list in
            // step with the leaf tests above, because a field missing here would let the group be
            // removed while that field is set.
            if (Features.AlarmSystem == null &&
                Features.Intercom == null &&
                Features.BuiltInWardrobes == null &&
                Features.FloorBoards == null &&
                Features.AboveGroundPool == null &&
                Features.IndoorPool == null &&
                Features.IngroundPool == null &&
                Features.OutdoorSpa == null &&
                Features.IndoorSpa == null &&
                Features.TennisCourt == null &&
                Features.Balcony == null &&
                Features.Deck == null &&
                Features.CourtYard == null &&
                Features.OutdoorEntertainmentArea == null &&
                Features.GardenShed == null &&
                Features.Fenced == null &&
                Features.SolarPanels == null &&
                Features.SolarHotWater == null &&
                Features.WaterTank == null &&
                Features.GreyWater == null &&
                Features.GreenAppliances == null &&
                Features.CityViews == null &&
                Features.DoubleGlazedWindows == null &&
                Features.Garden == null &&
                Features.SeparateDiningArea == null &&
                Features.GreenWaterFixtures == null &&
                Features.WaterViews == null &&
                Features.SewerType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.features").Parent).Remove();



            // close_to lists nearby places, from schools and parks to airports and effluent
            // plants, each with its own key and null test.
            if (CloseTo.Schools == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.schools").Parent).Remove();

            if (CloseTo.Railway == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.railway").Parent).Remove();

            if (CloseTo.ShoppingMall == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.shopping_mall").Parent).Remove();

            if (CloseTo.Parks == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.parks").Parent).Remove();

            if (CloseTo.CommunityFacilities == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.community_facilities").Parent).Remove();

            if (CloseTo.Entertainment == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.entertainment").Parent).Remove();

            if (CloseTo.Restaurants == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.restaurants").Parent).Remove();

            if (CloseTo.Recreation == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.recreation").Parent).Remove();

            if (CloseTo.Healthcare == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.healthcare").Parent).Remove();

            if (CloseTo.EmergencyServices == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.emergency_services").Parent).Remove();

            // RailwayLines uses the key railwaylines, which is separate from the railway key
            // tested for Railway. The two are looked up and removed independently.
            if (CloseTo.RailwayLines == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.railwaylines").Parent).Remove();

            if (CloseTo.Airports == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.airports").Parent).Remove();

            if (CloseTo.PowerStations == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.power_stations").Parent).Remove();

            if (CloseTo.TrashDumps == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.trashdumps").Parent).Remove();

            if (CloseTo.Jails == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.jails").Parent).Remove();

            if (CloseTo.Cemeteries == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.cemeteries").Parent).Remove();

            if (CloseTo.EffluentPlant == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to.effluent_plant").Parent).Remove();

            // Seventeen close_to fields decide the group. For example, with only Parks set,
            // close_to stays holding just parks.
            if (CloseTo.Schools == null &&
                CloseTo.Railway == null &&
                CloseTo.ShoppingMall == null &&
                CloseTo.Parks == null &&
                CloseTo.CommunityFacilities == null &&
                CloseTo.Entertainment == null &&
                CloseTo.Restaurants == null &&
                CloseTo.Recreation == null &&
                CloseTo.Healthcare == null &&
                CloseTo.EmergencyServices == null &&
                CloseTo.RailwayLines == null &&
                CloseTo.Airports == null &&
                CloseTo.PowerStations == null &&
                CloseTo.TrashDumps == null &&
                CloseTo.Jails == null &&
                CloseTo.Cemeteries == null &&
                CloseTo.EffluentPlant == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.close_to").Parent).Remove();



            // Furnishings pair an item with its type, such as DishWasher and DishWasherType. The
            // two are tested separately, so a set item with a null type keeps the item key and
            // drops the type key.
            if (Furnishings.Lounge == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.lounge").Parent).Remove();

            if (Furnishings.DiningTable == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.diningtable").Parent).Remove();

            if (Furnishings.DishWasher == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.dishwasher").Parent).Remove();

            if (Furnishings.DishWasherType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.dishwasher_type").Parent).Remove();

            if (Furnishings.WashingMachine == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.washing_machine").Parent).Remove();

            if (Furnishings.WashingMachineType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.washing_machine_type").Parent).Remove();

            if (Furnishings.Television == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.television").Parent).Remove();

            if (Furnishings.TelevisionType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.television_type").Parent).Remove();

            if (Furnishings.Fridge == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.fridge").Parent).Remove();

            if (Furnishings.FridgeType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings.fridge_type").Parent).Remove();

            // All ten furnishings fields, items and types alike, must be null for the furnishings
            // group to be removed.
            if (Furnishings.Lounge == null &&
                Furnishings.DiningTable == null &&
                Furnishings.DishWasher == null &&
                Furnishings.DishWasherType == null &&
                Furnishings.WashingMachine == null &&
                Furnishings.WashingMachineType == null &&
                Furnishings.Television == null &&
                Furnishings.TelevisionType == null &&
                Furnishings.Fridge == null &&
                Furnishings.FridgeType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.furnishings").Parent).Remove();



            // heating_cooling covers twelve fields. WoodHeating and WoodHeatingType are tested
            // apart, like the furnishings pairs, and the gas heating key is spelled gasheating
            // without an underscore.
            if (HeatingCooling.DuctedHeating == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.ducted_heating").Parent).Remove();

            if (HeatingCooling.DuctedCooling == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.ducted_cooling").Parent).Remove();

            if (HeatingCooling.SplitSystemHeating == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.split_system_heating").Parent).Remove();

            if (HeatingCooling.HydronicHeating == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.hydronic_heating").Parent).Remove();

            if (HeatingCooling.SplitSystemAc == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.split_system_ac").Parent).Remove();

            if (HeatingCooling.AirConditioning == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.air_conditioning").Parent).Remove();

            if (HeatingCooling.GasHeating == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.gasheating").Parent).Remove();

            if (HeatingCooling.ReverseCycleAc == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.reverse_cycle_ac").Parent).Remove();

            if (HeatingCooling.EvaporativeCooling == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.evaporative_cooling").Parent).Remove();

            if (HeatingCooling.WoodHeating == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.wood_heating").Parent).Remove();

            if (HeatingCooling.WoodHeatingType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.wood_heating_type").Parent).Remove();

            if (HeatingCooling.DuctedVacuum == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling.ducted_vacuum").Parent).Remove();

            // The twelve heating_cooling conditions mirror the leaf tests above. Only when all are
            // null is the heating_cooling key removed.
            if (HeatingCooling.DuctedHeating == null &&
                HeatingCooling.DuctedCooling == null &&
                HeatingCooling.SplitSystemHeating == null &&
                HeatingCooling.HydronicHeating == null &&
                HeatingCooling.SplitSystemAc == null &&
                HeatingCooling.AirConditioning == null &&
                HeatingCooling.GasHeating == null &&
                HeatingCooling.ReverseCycleAc == null &&
                HeatingCooling.EvaporativeCooling == null &&
                HeatingCooling.WoodHeating == null &&
                HeatingCooling.WoodHeatingType == null &&
                HeatingCooling.DuctedVacuum == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.heating_cooling").Parent).Remove();



            // other_data holds costs and services; Broadband with BroadbandType and PayTv with
            // PayTvType are tested as separate keys.
            if (OtherData.WaterCosts == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.other_data.water_costs").Parent).Remove();

            if (OtherData.Rates == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.other_data.rates").Parent).Remove();

            if (OtherData.Broadband == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.other_data.broadband").Parent).Remove();

            if (OtherData.BroadbandType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.other_data.broadband_type").Parent).Remove();

            if (OtherData.PayTv == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.other_data.paytv").Parent).Remove();

            if (OtherData.PayTvType == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.other_data.paytv_type").Parent).Remove();

            if (OtherData.PetRestrictions == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.other_data.pet_restrictions").Parent).Remove();

            // Seven other_data fields decide the group. With only PetRestrictions set, other_data
            // keeps that single key.
            if (OtherData.WaterCosts == null &&
                OtherData.Rates == null &&
                OtherData.Broadband == null &&
                OtherData.BroadbandType == null &&
                OtherData.PayTv == null &&
                OtherData.PayTvType == null &&
                OtherData.PetRestrictions == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.other_data").Parent).Remove();



            // This Title belongs to BusinessDetails and has its own path, business_details.title,
            // separate from the property title handled earlier.
            if (BusinessDetails.ShortCode == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.business_details.shortcode").Parent).Remove();

            if (BusinessDetails.Title == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.business_details.title").Parent).Remove();

            // business_details is dropped only when both ShortCode and Title are null.
            if (BusinessDetails.ShortCode == null &&
                BusinessDetails.Title == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.business_details").Parent).Remove();



            // agent has three fields, ShortCode, FirstName and LastName, each removed on its own
            // when null.
            if (Agent.ShortCode == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.agent.shortcode").Parent).Remove();

            if (Agent.FirstName == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.agent.first_name").Parent).Remove();

            if (Agent.LastName == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.agent.last_name").Parent).Remove();

            // Agent is the last group handled. After this step, each group handled here remains
            // only if at least one of its fields is set, or, for price, one of its own fields or
            // sub-objects is set.
            if (Agent.ShortCode == null &&
                Agent.FirstName == null &&
                Agent.LastName == null)
                ((JToken)JsonObject.SelectToken("ralsaliocard.agent").Parent).Remove();
        }

        #endregion
    }
}
