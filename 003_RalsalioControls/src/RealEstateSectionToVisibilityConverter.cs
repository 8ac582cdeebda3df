/*
 * Sets the visibility of each detail section of a real-estate card view, from the card as the
 * binding value and the section name as the parameter. Each case collapses its section when the
 * sub-object behind it is null or none of its fields holds data, and some sections read from two
 * sub-objects. Section names with no case here, and values that are not RealEstate, go to
 * BaseSectionToVisibilityConverter. A section that has data also ends up there, and because that
 * converter has no case for these names, the result is Visible.
 */
using Ralsalio.Card;
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Ralsalio.Controls
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class RealEstateSectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (WpfUtil.IsInDesignMode)
            {
                return Visibility.Visible;
            }

            // A wrong value type or a non-string parameter skips every rule below and leaves the
            // decision to the base converter.
            if (parameter is String && value is RealEstate)
            {
                string section = parameter as string;

                RealEstate card = value as RealEstate;

                switch (section)
                {
                    case "Furnishings":
                        // Every furnishing item and its type field must be null before the section
                        // hides; any one value, even just a FridgeType, keeps it shown.
                        if (card.Furnishings == null || 
                           (card.Furnishings.DiningTable == null && 
                            card.Furnishings.Lounge == null && 
                            card.Furnishings.DishWasher == null && 
                            card.Furnishings.DishWasherType == null && 
                            card.Furnishings.WashingMachine == null && 
                            card.Furnishings.WashingMachineType == null && 
                            card.Furnishings.Television == null && 
                            card.Furnishings.TelevisionType == null && 
                            card.Furnishings.Fridge == null && 
                            card.Furnishings.FridgeType == null))
                        {
                            return Visibility.Collapsed;
                        }
                        break;
                    case "Property":
                        // SaleType is compared with SaleType.Unknown instead of null, so Unknown
                        // counts as empty. The text fields use IsNullOrEmpty, which means a zoning
                        // of a single space still shows the section.
                        if (card.Property == null || 
                           (string.IsNullOrEmpty(card.Property.ResidentialCommercial) && 
                            string.IsNullOrEmpty(card.Property.Zoning) && 
                            string.IsNullOrEmpty(card.Property.Type) && 
                            string.IsNullOrEmpty(card.Property.Title) && 
                            string.IsNullOrEmpty(card.Property.Id) && 
                            card.Property.Built == null && 
                            string.IsNullOrEmpty(card.Property.Material) && 
                            card.Property.SaleType == SaleType.Unknown && 
                            card.Property.GreenRating == null && 
                            string.IsNullOrEmpty(card.Property.Faces) && 
                            string.IsNullOrEmpty(card.Property.FacesDisplay) && 
                            string.IsNullOrEmpty(card.Property.MobileHomeMake) &&
                            string.IsNullOrEmpty(card.Property.MobileHomeType) &&
                            card.Property.MobileHomeYear == null))
                        {
                            return Visibility.Collapsed;
                        }
                        break;
                    case "Features":
                        // Hiding needs both halves. First, Features is null or all its flags are
                        // null. Second, OtherData is null or both PetRestrictions and Broadband
                        // are null; here && binds tighter than ||, so OtherData is only
                        // dereferenced when it is not null. For example, a card with no Features
                        // but Broadband set still shows this section.
                        if (card.Features == null || 
                           (card.Features.AboveGroundPool == null && 
                            card.Features.AlarmSystem == null && 
                            card.Features.Balcony == null && 
                            card.Features.BuiltInWardrobes == null && 
                            card.Features.CityViews == null && 
                            card.Features.CourtYard == null && 
                            card.Features.Deck == null && 
                            card.Features.DoubleGlazedWindows == null && 
                            card.Features.Fenced == null && 
                            card.Features.FloorBoards == null && 
                            card.Features.Garden == null && 
                            card.Features.GardenShed == null && 
                            card.Features.GreenAppliances == null && 
                            card.Features.GreenWaterFixtures == null && 
                            card.Features.GreyWater == null && 
                            card.Features.IndoorSpa == null && 
                            card.Features.IndoorPool == null && 
                            card.Features.IngroundPool == null && 
                            card.Features.Intercom == null && 
                            card.Features.OutdoorSpa == null && 
                            card.Features.OutdoorEntertainmentArea == null &&
                            card.Features.SeparateDiningArea == null &&
                            card.Features.SolarHotWater == null && 
                            card.Features.SolarPanels == null && 
                            card.Features.TennisCourt == null && 
                            card.Features.WaterViews == null &&
                            card.Features.WaterTank == null)
                            &&
                           (card.OtherData == null ||
                            (card.OtherData.PetRestrictions == null) &&
                            card.OtherData.Broadband == null))
                        {
                            return Visibility.Collapsed;
                        }
                        break;
                    case "HeatingCooling":
                        // WoodHeatingType is checked as text, unlike the other heating fields, so
                        // an empty string counts as absent.
                        if (card.HeatingCooling == null ||
                           (card.HeatingCooling.AirConditioning == null &&
                            card.HeatingCooling.DuctedCooling == null &&
                            card.HeatingCooling.DuctedHeating == null &&
                            card.HeatingCooling.DuctedVacuum == null &&
                            card.HeatingCooling.EvaporativeCooling == null &&
                            card.HeatingCooling.GasHeating == null &&
                            card.HeatingCooling.HydronicHeating == null &&
                            card.HeatingCooling.SplitSystemAc == null &&
                            card.HeatingCooling.SplitSystemHeating == null &&
                            card.HeatingCooling.ReverseCycleAc == null &&
                            card.HeatingCooling.WoodHeating == null &&
                            string.IsNullOrEmpty(card.HeatingCooling.WoodHeatingType)))
                        {
                            return Visibility.Collapsed;
                        }
                        break;
                    case "Location":
                        // This case uses IsNullOrWhiteSpace, so a Province of only spaces counts
                        // as missing. Both Province and SchoolDistrict must be blank to collapse
                        // the section.
                        if (card.AddressExtra == null || (string.IsNullOrWhiteSpace(card.AddressExtra.Province) && string.IsNullOrWhiteSpace(card.AddressExtra.SchoolDistrict)))
                        {
                            return Visibility.Collapsed;
                        }

                        break;
                    case "CloseTo":
                        // Every nearby-amenity field must be null; a value in any one of them,
                        // such as only Parks, keeps the section shown.
                        if(card.CloseTo == null ||
                           (card.CloseTo.Airports == null &&
                            card.CloseTo.Cemeteries == null &&
                            card.CloseTo.CommunityFacilities == null &&
                            card.CloseTo.EffluentPlant == null &&
                            card.CloseTo.EmergencyServices == null &&
                            card.CloseTo.Entertainment == null &&
                            card.CloseTo.Healthcare == null && 
                            card.CloseTo.Jails == null &&
                            card.CloseTo.Parks == null &&
                            card.CloseTo.PowerStations == null && 
                            card.CloseTo.Railway == null && 
                            card.CloseTo.RailwayLines == null && 
                            card.CloseTo.Recreation == null && 
                            card.CloseTo.Restaurants == null && 
                            card.CloseTo.Schools == null && 
                            card.CloseTo.ShoppingMall == null && 
                            card.CloseTo.TrashDumps == null))
                        {
                            return Visibility.Collapsed;
                        }
                        break;
                    case "Utilities":
                        // The utilities come from two sub-objects: Rates and WaterCosts in
                        // OtherData, and SewerType in Features. The section collapses only when
                        // both sides are empty. For example, null OtherData with a SewerType of
                        // "Septic" stays visible, and set Rates with null Features also stays
                        // visible.
                        if ((card.OtherData == null ||
                           (card.OtherData.Rates == null && 
                            card.OtherData.WaterCosts == null)) && 
                            (card.Features == null || String.IsNullOrWhiteSpace(card.Features.SewerType)))
                        {
                            return Visibility.Collapsed;
                        }
                        break;
                    default:
                        break;
                }
            }

            // Names like Description and Other are decided by the base rules, which hold only when
            // RealEstate is also a Base.
            return new BaseSectionToVisibilityConverter().Convert(value, targetType, parameter, culture);
        }

        /// <summary>
        /// No reverse mapping exists from Visibility back to a card, so only one-way bindings can
        /// use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

       
    }
}
