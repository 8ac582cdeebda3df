// Stand-in for the enumerations of the EWS Managed API (Microsoft.Exchange.WebServices.Data) that
// the Exchange synchronisation uses.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1 }
    /// <summary>
    /// WellKnownFolderName here holds only some of the EWS names; the library also has folders such
    /// as JunkEmail. Code that uses any of the others cannot compile against this stub.
    /// </summary>
    public enum WellKnownFolderName { Calendar, Contacts, DeletedItems, Drafts, Inbox, Journal, Notes, Outbox, SentItems, Tasks, MsgFolderRoot, Root }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum FolderTraversal { Shallow, Deep, SoftDeleted }
    public enum ItemTraversal { Shallow, SoftDeleted, Associated }
    public enum DefaultExtendedPropertySet { Meeting, Appointment, Common, PublicStrings, Address, InternetHeaders, CalendarAssistant, UnifiedMessaging, Task }
    public enum MapiPropertyType { String, Integer, Boolean, SystemTime, Double, Long, Binary, StringArray }
    public enum PhysicalAddressKey { Business, Home, Other }
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax,
        HomePhone, HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex,
        TtyTddPhone
    }
    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum SyncFolderItemsScope { NormalItems, NormalAndAssociatedItems }
    public enum ChangeType { Create, Update, Delete, ReadFlagChange }
}
