// Stand-in for the Outlook interop item interfaces (Microsoft.Office.Interop.Outlook): ContactItem
// (an Outlook contact) and MailItem (a message), with the members the add-in and the core read and
// write. The stand-in Outlook host (Stubs.Office.OutlookHost) keeps the items in memory.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Members contacts and mails share (the stand-in's own grouping of the common item members).</summary>
    public interface _ItemCommon : ItemEvents_10_Event
    {
        Application Application { get; }
        NameSpace Session { get; }
        /// <summary>The folder holding the item (null before it is saved).</summary>
        object Parent { get; }
        OlObjectClass Class { get; }
        /// <summary>Unique id, given when the item is first stored.</summary>
        string EntryID { get; }
        string MessageClass { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        /// <summary>Category names separated by ", " (null when there are none).</summary>
        string Categories { get; set; }
        OlSensitivity Sensitivity { get; set; }
        DateTime CreationTime { get; }
        DateTime LastModificationTime { get; }
        /// <summary>False while there are changes not yet saved.</summary>
        bool Saved { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        Attachments Attachments { get; }
        Inspector GetInspector { get; }

        bool IsMarkedAsTask { get; }
        string FlagRequest { get; set; }
        DateTime TaskStartDate { get; set; }
        DateTime TaskDueDate { get; set; }
        DateTime TaskCompletedDate { get; set; }
        bool ReminderSet { get; set; }
        DateTime ReminderTime { get; set; }
        void MarkAsTask(OlMarkInterval MarkInterval);
        void ClearTaskFlag();

        /// <summary>Raises Write and stores the item (in the default folder of its type when it has none).</summary>
        void Save();
        /// <summary>Moves the item to Deleted Items; an item already there is removed for good.</summary>
        void Delete();
        /// <summary>Opens the item in an inspector, which becomes the active one.</summary>
        void Display(object Modal = null);
        /// <summary>Closes the item's inspector.</summary>
        void Close(OlInspectorClose SaveMode);
    }

    public interface ContactItem : _ItemCommon
    {
        string FileAs { get; set; }
        string FullName { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string Suffix { get; set; }
        string Title { get; set; }
        string NickName { get; set; }
        string CompanyName { get; set; }
        string JobTitle { get; set; }
        string Department { get; set; }
        string Email1Address { get; set; }
        string Email1AddressType { get; set; }
        string Email1DisplayName { get; set; }
        string Email2Address { get; set; }
        string Email2AddressType { get; set; }
        string Email2DisplayName { get; set; }
        string Email3Address { get; set; }
        string Email3AddressType { get; set; }
        string Email3DisplayName { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string Business2TelephoneNumber { get; set; }
        string BusinessFaxNumber { get; set; }
        string MobileTelephoneNumber { get; set; }
        string HomeTelephoneNumber { get; set; }
        string Home2TelephoneNumber { get; set; }
        string HomeFaxNumber { get; set; }
        string OtherTelephoneNumber { get; set; }
        string OtherFaxNumber { get; set; }
        string CallbackTelephoneNumber { get; set; }
        string CarTelephoneNumber { get; set; }
        string ISDNNumber { get; set; }
        string PagerNumber { get; set; }
        string PrimaryTelephoneNumber { get; set; }
        string RadioTelephoneNumber { get; set; }
        string TelexNumber { get; set; }
        string TTYTDDTelephoneNumber { get; set; }
        string AssistantTelephoneNumber { get; set; }
        string CompanyMainTelephoneNumber { get; set; }
        string BusinessAddress { get; set; }
        string BusinessAddressStreet { get; set; }
        string BusinessAddressCity { get; set; }
        string BusinessAddressState { get; set; }
        string BusinessAddressPostalCode { get; set; }
        string BusinessAddressCountry { get; set; }
        string HomeAddress { get; set; }
        string HomeAddressStreet { get; set; }
        string HomeAddressCity { get; set; }
        string HomeAddressState { get; set; }
        string HomeAddressPostalCode { get; set; }
        string HomeAddressCountry { get; set; }
        string OtherAddress { get; set; }
        string OtherAddressStreet { get; set; }
        string OtherAddressCity { get; set; }
        string OtherAddressState { get; set; }
        string OtherAddressPostalCode { get; set; }
        string OtherAddressCountry { get; set; }
        string WebPage { get; set; }
        string BusinessHomePage { get; set; }
        string PersonalHomePage { get; set; }
        string IMAddress { get; set; }
        string User1 { get; set; }
        string User2 { get; set; }
        string User3 { get; set; }
        string User4 { get; set; }
        DateTime Birthday { get; set; }
        DateTime Anniversary { get; set; }
    }

    public interface MailItem : _ItemCommon
    {
        string HTMLBody { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string To { get; set; }
        string CC { get; set; }
        string BCC { get; set; }
        Recipients Recipients { get; }
        string SenderName { get; set; }
        string SenderEmailAddress { get; set; }
        DateTime ReceivedTime { get; }
        DateTime SentOn { get; }
        bool Sent { get; }
        bool UnRead { get; set; }
        /// <summary>Raises Send, then files the mail in Sent Items.</summary>
        void Send();
    }
}
