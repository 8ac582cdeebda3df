/*
 * Describes a listing's building and sale status, and derives display text and flags from its raw
 * fields. SaleType feeds SaleTypeDisplay and the IsForSale, IsForRent and IsForAuction flags, Type
 * feeds IsMobileHome, and Faces feeds FacesDisplay. In the WPF designer all four flags return true
 * before any field is read.
 */
using System;
using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
    public class Property
    {
        public string ResidentialCommercial { get; set; }
        public string Zoning { get; set; }
        public string Type { get; set; }
        public bool IsMobileHome
        {
            get
            {
                // Design mode is checked before Type, so this is true at design time even when
                // Type is null.
                if (WpfUtil.IsInDesignMode)
                    return true;

                if (Type == null)
                    return false;
                
                // The test is a lower-cased substring match, so "Mobile Home" and "MOBILE" give
                // true, and so does any type that merely contains the letters, such as
                // "Automobile".
                if (Type.ToLower().Contains("mobile"))
                    return true;

                return false;
            }
        }
        public string Title { get; set; }
        public string Id { get; set; }
        public int? Built { get; set; }
        public string Material { get; set; }
        public SaleType SaleType { get; set; } // Sale, Rent etc
        public string SaleTypeDisplay
        {
            get
            {
                // Values without a case, Unknown included, give an empty string rather than null.
                switch (SaleType)
                {
                    case SaleType.Sale:
                        return "For Sale";
                    case SaleType.Rent:
                        return "For Rent";
                    case SaleType.Auction:
                        return "For Auction";
                    case SaleType.SaleAndRent:
                        return "For Sale/Rent";
                    default:
                        return "";
                }
            }
        }

        public bool IsForSale
        {
            get
            {
                if (WpfUtil.IsInDesignMode)
                    return true;

                if (SaleType == SaleType.Unknown)
                    return false;

                // SaleAndRent counts as both, so it makes IsForSale and IsForRent true at once.
                if (SaleType == SaleType.Sale || SaleType == SaleType.SaleAndRent)
                    return true;

                return false;
            }
        }

        public bool IsForRent
        {
            get
            {
                if (WpfUtil.IsInDesignMode)
                    return true;

                if (SaleType == SaleType.Unknown)
                    return false;

                if (SaleType == SaleType.Rent || SaleType == SaleType.SaleAndRent)
                    return true;

                return false;
            }
        }

        public bool IsForAuction
        {
            get
            {
                if (WpfUtil.IsInDesignMode)
                    return true;

                if (SaleType == SaleType.Unknown)
                    return false;

                // Only a plain Auction qualifies; SaleAndRent does not count as an auction.
                if (SaleType == SaleType.Auction)
                    return true;

                return false;
            }
        }

        public int? GreenRating { get; set; }
        public string Faces { get; set; } // N, S, E, W
        public string FacesDisplay
        {
            get
            {
                // Only the exact upper-case letters match, so "n", "NE" or null give an empty
                // string.
                switch (Faces)
                {
                    case "N":
                        return "North";
                    case "S":
                        return "South";
                    case "E":
                        return "East";
                    case "W":
                        return "West";
                    default:
                        return "";
                }
            }
        }

        public string MobileHomeMake { get; set; }
        public string MobileHomeType { get; set; }
        public int? MobileHomeYear { get; set; }
    }
}
