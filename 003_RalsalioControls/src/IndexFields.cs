/*
 * Holds a shared, ordered list of card field names and an event-argument type that carries a list
 * of short codes. The names are written either as dotted paths such as Meta.Task.DueDate or as
 * flattened indexed names such as Images0Checksum through Images3Title.
 */
using System;
using System.Collections.Generic;

namespace Ralsalio.Controls
{
    /// <summary>
    /// A plain holder that does not derive from EventArgs. The list reference passed in is kept as
    /// given, so later changes made by the caller show through here, and a null list is accepted.
    /// </summary>
    public class ShortCodesEventArgs
    {
        /// <summary>
        /// The private setter means only the constructor assigns the reference, though the list
        /// itself stays mutable.
        /// </summary>
        public IList<string> ShortCodes { get; private set; }

        public ShortCodesEventArgs( IList<string> ShortCodes )
        {
            this.ShortCodes = ShortCodes;
        }
    }
    public static class IndexFields
    {
        /// <summary>
        /// A public static field that is neither readonly nor wrapped, so any code can replace it
        /// or add and remove entries, and every reader of IndexFields.ForSearch then sees that
        /// change. The list is built once, when the class is first used, and keeps the order
        /// written here. Both the plain name Price and nested paths under Price appear, as do
        /// ShortCode and the nested BusinessDetails.ShortCode and Agent.ShortCode, so these are
        /// distinct entries rather than one grouped field.
        /// </summary>
        public static IList<string> ForSearch = new List<string>
        {
            "ShortCode",
            "CardId",
            "Star.Id",
            "Star.StarId",
            "Star.FriendlyName",
            "CardVersion",
            "CardType",
            "Address.Address.Address1",
            "Address.Address.Address2",
            "Address.Address.City",
            "Address.Address.State",
            "Address.Address.Country",
            "Address.Address.Zip",
            "CoverImage1Index",
            "CoverImage2Index",
            "Thumbnail",
            "ImageQuality",
            "ImagesCount",
            "Meta.MetaId",
            "Meta.Created",
            "Meta.Notes",
            "Meta.Rating",
            "Meta.Task.Priority",
            "Meta.Task.Action",
            "Meta.Task.Note",
            "Meta.Task.StartDate",
            "Meta.Task.DueDate",
            "Meta.Task.Reminder",
            "Meta.Task.Completed",
            "Meta.Tags",
            "CardEx.Created",
            "CardEx.Accessed",
            "CardEx.VerifiedChecksum",
            "Audit.Built",
            "Audit.CardOwnership",
            "Audit.FromAttachment",
            "Audit.FromDownload",
            "Audit.FromFileSystem",
            "Audit.IsContact",
            "Audit.IsLatest",
            "Audit.IsStub",
            "Audit.JsonCreated",
            "Audit.SchemaVersion",
            "Audit.Downloaded",
            "Audit.LastDownloadAction",
            "Audit.Expiry",
            "Audit.IsExpired",
            "Name.CompanyName",
            "Slogan",
            "Phone.Phone_1.Number",
            "Phone.Phone_1.Formatted",
            "Phone.Phone_1.CountryCode",
            "Phone.Phone_1.CountryName",
            "Phone.Phone_2.Number",
            "Phone.Phone_2.Formatted",
            "Phone.Phone_2.CountryCode",
            "Phone.Phone_2.CountryName",
            "Name.ContactName1",
            "Name.ContactName2",
            "Images0Checksum",
            "Images0Orientation",
            "Images0Source",
            "Images0Title",
            "Images1Checksum",
            "Images1Orientation",
            "Images1Source",
            "Images1Title",
            "Images2Checksum",
            "Images2Orientation",
            "Images2Source",
            "Images2Title",
            "Name.Contact.FirstName",
            "Name.Contact.MiddleName",
            "Name.Contact.LastName",
            "Position",
            "Phone.Business_Phone_1.Number",
            "Phone.Business_Phone_1.Formatted",
            "Phone.Business_Phone_1.Extension",
            "Phone.Business_Phone_1.CountryCode",
            "Phone.Business_Phone_1.CountryName",
            "Phone.Mobile_1.Number",
            "Phone.Mobile_1.Formatted",
            "Phone.Mobile_1.CountryCode",
            "Phone.Mobile_1.CountryName",
            "Phone.Listing_Phone.Number",
            "Phone.Listing_Phone.Formatted",
            "Phone.Listing_Phone.CountryCode",
            "Phone.Listing_Phone.CountryName",
            "Images3Checksum",
            "Images3Orientation",
            "Images3Source",
            "Images3Title",
            "Name.Name",
            "Name.Title",
            "Price",
            "PriceType",
            "Condition",
            "Property.Type",
            "Property.SaleType",
            "Price.Sale.Price",
            "Price.Rent.Price",
            "Price.Currency",
            "Price.Auction.AuctionDate",
            "Price.UnderContract",
            "Rooms.Bedrooms",
            "Rooms.Bathrooms",
            "Rooms.GarageSpaces",
            "Rooms.Carports",
            "Rooms.OpenCarSpaces",
            "Rooms.SecuredParkingSpaces",
            "Land.BuildingSize",
            "Land.LandSize",
            "Land.TotalSize",
            "Land.Unit",
            "BusinessDetails.ShortCode",
            "BusinessDetails.Title",
            "Agent.ShortCode",
            "Agent.FirstName",
            "Agent.LastName"
        };
    }
}
