// Stand-in for Outlook's item store: the in-memory contacts and mails behind the interop interfaces
// ContactItem and MailItem (Microsoft.Office.Interop.Outlook). Values live in a property bag; Save,
// Delete and Display go through the stand-in Outlook host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Stubs.Office
{
    /// <summary>Something whose properties a PropertyAccessor reads and writes by schema name.</summary>
    internal interface IPropertyStore
    {
        bool TryGetSchemaProperty(string name, out object value);
        void SetSchemaProperty(string name, object value);
    }

    internal abstract class ItemBase : _ItemCommon, IPropertyStore
    {
        internal readonly OutlookHost Host;
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, object> schemaProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal HostFolder Folder;
        internal string Id;
        DateTime created, modified;
        bool saved = true;
        readonly UserProperties userProperties;
        readonly Attachments attachments;

        protected ItemBase(OutlookHost host, string messageClass)
        {
            Host = host;
            userProperties = new UserProperties(this);
            attachments = new Attachments(this);
            values["MessageClass"] = messageClass;
            values["TaskStartDate"] = OutlookHost.NoDate;
            values["TaskDueDate"] = OutlookHost.NoDate;
            values["TaskCompletedDate"] = OutlookHost.NoDate;
            values["ReminderTime"] = OutlookHost.NoDate;
        }

        internal string GetString(string name)
        {
            lock (Host.SyncRoot)
            {
                object value;
                return values.TryGetValue(name, out value) ? value as string : null;
            }
        }

        internal T Get<T>(string name)
        {
            lock (Host.SyncRoot)
            {
                object value;
                return values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
            }
        }

        /// <summary>Stores a built-in property and raises PropertyChange.</summary>
        internal void Set(string name, object value)
        {
            lock (Host.SyncRoot)
            {
                values[name] = value;
                saved = false;
            }
            Host.Raise(PropertyChange, h => h(name));
        }

        /// <summary>Marks the item as changed since it was saved.</summary>
        internal void Changed() { lock (Host.SyncRoot) saved = false; }

        internal void UserPropertyChanged(string name)
        {
            Changed();
            Host.Raise(CustomPropertyChange, h => h(name));
        }

        /// <summary>Called by the host when the item is stored.</summary>
        internal void Stored(DateTime now)
        {
            lock (Host.SyncRoot)
            {
                if (created == default(DateTime)) created = now;
                modified = now;
                saved = true;
            }
        }

        public Application Application { get { return Host.Application; } }
        public NameSpace Session { get { return Host.Session; } }
        public object Parent { get { lock (Host.SyncRoot) return Folder; } }
        public abstract OlObjectClass Class { get; }
        public string EntryID { get { lock (Host.SyncRoot) return Id; } }
        public string MessageClass { get { return GetString("MessageClass"); } set { Set("MessageClass", value); } }
        public string Subject { get { return GetString("Subject"); } set { Set("Subject", value); } }
        public virtual string Body { get { return GetString("Body"); } set { Set("Body", value); } }

        public string Categories
        {
            get { var s = GetString("Categories"); return string.IsNullOrEmpty(s) ? null : s; }
            set { Set("Categories", value); }
        }

        public OlSensitivity Sensitivity { get { return Get<OlSensitivity>("Sensitivity"); } set { Set("Sensitivity", value); } }
        public DateTime CreationTime { get { lock (Host.SyncRoot) return created == default(DateTime) ? OutlookHost.NoDate : created; } }
        public DateTime LastModificationTime { get { lock (Host.SyncRoot) return modified == default(DateTime) ? OutlookHost.NoDate : modified; } }
        public bool Saved { get { lock (Host.SyncRoot) return saved; } }
        public UserProperties UserProperties { get { return userProperties; } }
        public PropertyAccessor PropertyAccessor { get { return new PropertyAccessor(this); } }
        public Attachments Attachments { get { return attachments; } }
        public Inspector GetInspector { get { return Host.InspectorFor(this, true); } }

        public bool IsMarkedAsTask { get { return Get<bool>("IsMarkedAsTask"); } }
        public string FlagRequest { get { return GetString("FlagRequest") ?? ""; } set { Set("FlagRequest", value); } }
        public DateTime TaskStartDate { get { return Get<DateTime>("TaskStartDate"); } set { Set("TaskStartDate", value); } }
        public DateTime TaskDueDate { get { return Get<DateTime>("TaskDueDate"); } set { Set("TaskDueDate", value); } }
        public DateTime TaskCompletedDate { get { return Get<DateTime>("TaskCompletedDate"); } set { Set("TaskCompletedDate", value); } }
        public bool ReminderSet { get { return Get<bool>("ReminderSet"); } set { Set("ReminderSet", value); } }
        public DateTime ReminderTime { get { return Get<DateTime>("ReminderTime"); } set { Set("ReminderTime", value); } }

        /// <summary>Flags the item for follow-up ("Follow up") with start and due dates after the interval.</summary>
        public void MarkAsTask(OlMarkInterval MarkInterval)
        {
            var today = DateTime.Today;
            Set("IsMarkedAsTask", true);
            if (string.IsNullOrEmpty(GetString("FlagRequest"))) Set("FlagRequest", "Follow up");
            switch (MarkInterval)
            {
                case OlMarkInterval.olMarkToday: TaskStartDate = today; TaskDueDate = today; break;
                case OlMarkInterval.olMarkTomorrow: TaskStartDate = today.AddDays(1); TaskDueDate = today.AddDays(1); break;
                case OlMarkInterval.olMarkThisWeek: TaskStartDate = today; TaskDueDate = today.AddDays(((int)DayOfWeek.Friday - (int)today.DayOfWeek + 7) % 7); break;
                case OlMarkInterval.olMarkNextWeek:
                    var monday = today.AddDays(((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7 == 0 ? 7 : ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7);
                    TaskStartDate = monday; TaskDueDate = monday.AddDays(4); break;
                case OlMarkInterval.olMarkComplete: TaskCompletedDate = today; break;
            }
        }

        public void ClearTaskFlag()
        {
            Set("IsMarkedAsTask", false);
            Set("FlagRequest", "");
            TaskStartDate = OutlookHost.NoDate;
            TaskDueDate = OutlookHost.NoDate;
            TaskCompletedDate = OutlookHost.NoDate;
            ReminderSet = false;
        }

        public void Save()
        {
            bool cancel = false;
            Host.Raise(Write, h => h(ref cancel));
            if (!cancel) Host.StoreItem(this, null);
        }

        public void Delete()
        {
            bool cancel = false;
            Host.Raise(BeforeDelete, h => h(this, ref cancel));
            if (!cancel) Host.DeleteItem(this);
        }

        public void Display(object Modal = null) { Host.InspectorFor(this, true).Display(Modal); }

        public void Close(OlInspectorClose SaveMode)
        {
            var inspector = Host.InspectorFor(this, false);
            if (inspector != null) inspector.Close(SaveMode);
            else if (SaveMode == OlInspectorClose.olSave && !Saved) Save();
        }

        /// <summary>A property by schema name: the DASL names the add-in filters on, else the values set through a PropertyAccessor.</summary>
        public virtual bool TryGetSchemaProperty(string name, out object value)
        {
            // In Outlook, PropertyAccessor.GetProperty can read any MAPI property the item holds.
            // This stub maps only the few names in this switch to item properties. Any other name
            // returns only a value stored earlier through SetSchemaProperty, and the method
            // returns false when no such value was stored. The message-flag and keywords cases
            // also fall through to that store when the item is not flagged or has no categories.
            switch (name.ToLowerInvariant())
            {
                case "http://schemas.microsoft.com/mapi/proptag/0x001a001e":
                case "http://schemas.microsoft.com/mapi/proptag/0x001a001f":
                    value = MessageClass; return true;
                case "http://schemas.microsoft.com/mapi/proptag/0x0037001e":
                case "http://schemas.microsoft.com/mapi/proptag/0x0037001f":
                case "urn:schemas:httpmail:subject":
                    value = Subject ?? ""; return true;
                case "urn:schemas:httpmail:hasattachment":
                    value = Attachments.Count > 0; return true;
                case "urn:schemas:httpmail:messageflag":
                    value = FlagRequest;
                    if (IsMarkedAsTask && value as string != "") return true;
                    break;
                case "urn:schemas-microsoft-com:office:office#keywords":
                    value = Categories; if (value != null) return true;
                    break;
            }
            lock (Host.SyncRoot) return schemaProperties.TryGetValue(name, out value);
        }

        public void SetSchemaProperty(string name, object value)
        {
            switch (name.ToLowerInvariant())
            {
                case "http://schemas.microsoft.com/mapi/proptag/0x001a001e":
                case "http://schemas.microsoft.com/mapi/proptag/0x001a001f":
                    MessageClass = value as string; return;
                case "urn:schemas:httpmail:messageflag":
                    FlagRequest = value as string ?? ""; Set("IsMarkedAsTask", value != null); return;
            }
            lock (Host.SyncRoot)
            {
                if (value == null) schemaProperties.Remove(name); else schemaProperties[name] = value;
                saved = false;
            }
        }

        /// <summary>The value a [Name] filter reads: a public property, else a user property.</summary>
        internal object ValueOf(string name)
        {
            var property = GetType().GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (property != null && property.GetIndexParameters().Length == 0) return property.GetValue(this, null);
            var user = UserProperties.Find(name);
            return user == null ? null : user.Value;
        }

        internal void RaiseBeforeRead() { Host.Raise(BeforeRead, h => h()); }
        internal void RaiseRead() { Host.Raise(Read, h => h()); }

        internal bool RaiseOpen()
        {
            bool cancel = false;
            Host.Raise(openHandlers, h => h(ref cancel));
            return !cancel;
        }

        internal bool RaiseClose()
        {
            bool cancel = false;
            Host.Raise(closeHandlers, h => h(ref cancel));
            return !cancel;
        }

        internal bool RaiseSend()
        {
            bool cancel = false;
            Host.Raise(sendHandlers, h => h(ref cancel));
            return !cancel;
        }

        ItemEvents_10_OpenEventHandler openHandlers;
        ItemEvents_10_CloseEventHandler closeHandlers;
        ItemEvents_10_SendEventHandler sendHandlers;

        public event ItemEvents_10_WriteEventHandler Write;
        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
        public event ItemEvents_10_CustomPropertyChangeEventHandler CustomPropertyChange;
        public event ItemEvents_10_BeforeReadEventHandler BeforeRead;
        public event ItemEvents_10_ReadEventHandler Read;
        public event ItemEvents_10_CustomActionEventHandler CustomAction;
        public event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;

        event ItemEvents_10_OpenEventHandler ItemEvents_10_Event.Open
        {
            add { lock (Host.SyncRoot) openHandlers += value; }
            remove { lock (Host.SyncRoot) openHandlers -= value; }
        }

        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close
        {
            add { lock (Host.SyncRoot) closeHandlers += value; }
            remove { lock (Host.SyncRoot) closeHandlers -= value; }
        }

        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send
        {
            add { lock (Host.SyncRoot) sendHandlers += value; }
            remove { lock (Host.SyncRoot) sendHandlers -= value; }
        }
    }

    /// <summary>An Outlook contact.</summary>
    internal class HostContact : ItemBase, ContactItem
    {
        internal HostContact(OutlookHost host) : base(host, "IPM.Contact") { }

        public override OlObjectClass Class { get { return OlObjectClass.olContact; } }

        /// <summary>As stored, or made from the names ("Last, First") when never set.</summary>
        public string FileAs
        {
            get
            {
                var fileAs = GetString("FileAs");
                if (!string.IsNullOrEmpty(fileAs)) return fileAs;
                if (!string.IsNullOrEmpty(LastName)) return string.IsNullOrEmpty(FirstName) ? LastName : LastName + ", " + FirstName;
                return !string.IsNullOrEmpty(FullName) ? FullName : (CompanyName ?? "");
            }
            set { Set("FileAs", value); }
        }

        /// <summary>As stored, or the first, middle and last names joined; setting it fills empty first/last names.</summary>
        public string FullName
        {
            get
            {
                var fullName = GetString("FullName");
                if (!string.IsNullOrEmpty(fullName)) return fullName;
                return string.Join(" ", new[] { FirstName, MiddleName, LastName }.Where(n => !string.IsNullOrEmpty(n)));
            }
            set
            {
                // In Outlook, setting FullName parses the new name into the name parts. This stub
                // fills FirstName and LastName only when both are still empty. It splits at the
                // last space, so "Ann Marie Lee" gives FirstName "Ann Marie" and LastName "Lee",
                // and a name with no space becomes FirstName alone. Once either part is set, a new
                // FullName leaves both parts as they are.
                Set("FullName", value);
                var name = (value ?? "").Trim();
                int space = name.LastIndexOf(' ');
                if (string.IsNullOrEmpty(GetString("FirstName")) && string.IsNullOrEmpty(GetString("LastName")) && name.Length > 0)
                {
                    if (space < 0) Set("FirstName", name);
                    else
                    {
                        Set("FirstName", name.Substring(0, space).Trim());
                        Set("LastName", name.Substring(space + 1));
                    }
                }
            }
        }

        public override string Body { get { return GetString("Body"); } set { Set("Body", value); } }

        public string FirstName { get { return GetString("FirstName"); } set { Set("FirstName", value); } }
        public string MiddleName { get { return GetString("MiddleName"); } set { Set("MiddleName", value); } }
        public string LastName { get { return GetString("LastName"); } set { Set("LastName", value); } }
        public string Suffix { get { return GetString("Suffix"); } set { Set("Suffix", value); } }
        public string Title { get { return GetString("Title"); } set { Set("Title", value); } }
        public string NickName { get { return GetString("NickName"); } set { Set("NickName", value); } }
        public string CompanyName { get { return GetString("CompanyName"); } set { Set("CompanyName", value); } }
        public string JobTitle { get { return GetString("JobTitle"); } set { Set("JobTitle", value); } }
        public string Department { get { return GetString("Department"); } set { Set("Department", value); } }
        public string Email1Address { get { return GetString("Email1Address"); } set { Set("Email1Address", value); } }
        public string Email1AddressType { get { return GetString("Email1AddressType"); } set { Set("Email1AddressType", value); } }
        public string Email1DisplayName { get { return GetString("Email1DisplayName"); } set { Set("Email1DisplayName", value); } }
        public string Email2Address { get { return GetString("Email2Address"); } set { Set("Email2Address", value); } }
        public string Email2AddressType { get { return GetString("Email2AddressType"); } set { Set("Email2AddressType", value); } }
        public string Email2DisplayName { get { return GetString("Email2DisplayName"); } set { Set("Email2DisplayName", value); } }
        public string Email3Address { get { return GetString("Email3Address"); } set { Set("Email3Address", value); } }
        public string Email3AddressType { get { return GetString("Email3AddressType"); } set { Set("Email3AddressType", value); } }
        public string Email3DisplayName { get { return GetString("Email3DisplayName"); } set { Set("Email3DisplayName", value); } }
        public string BusinessTelephoneNumber { get { return GetString("BusinessTelephoneNumber"); } set { Set("BusinessTelephoneNumber", value); } }
        public string Business2TelephoneNumber { get { return GetString("Business2TelephoneNumber"); } set { Set("Business2TelephoneNumber", value); } }
        public string BusinessFaxNumber { get { return GetString("BusinessFaxNumber"); } set { Set("BusinessFaxNumber", value); } }
        public string MobileTelephoneNumber { get { return GetString("MobileTelephoneNumber"); } set { Set("MobileTelephoneNumber", value); } }
        public string HomeTelephoneNumber { get { return GetString("HomeTelephoneNumber"); } set { Set("HomeTelephoneNumber", value); } }
        public string Home2TelephoneNumber { get { return GetString("Home2TelephoneNumber"); } set { Set("Home2TelephoneNumber", value); } }
        public string HomeFaxNumber { get { return GetString("HomeFaxNumber"); } set { Set("HomeFaxNumber", value); } }
        public string OtherTelephoneNumber { get { return GetString("OtherTelephoneNumber"); } set { Set("OtherTelephoneNumber", value); } }
        public string OtherFaxNumber { get { return GetString("OtherFaxNumber"); } set { Set("OtherFaxNumber", value); } }
        public string CallbackTelephoneNumber { get { return GetString("CallbackTelephoneNumber"); } set { Set("CallbackTelephoneNumber", value); } }
        public string CarTelephoneNumber { get { return GetString("CarTelephoneNumber"); } set { Set("CarTelephoneNumber", value); } }
        public string ISDNNumber { get { return GetString("ISDNNumber"); } set { Set("ISDNNumber", value); } }
        public string PagerNumber { get { return GetString("PagerNumber"); } set { Set("PagerNumber", value); } }
        public string PrimaryTelephoneNumber { get { return GetString("PrimaryTelephoneNumber"); } set { Set("PrimaryTelephoneNumber", value); } }
        public string RadioTelephoneNumber { get { return GetString("RadioTelephoneNumber"); } set { Set("RadioTelephoneNumber", value); } }
        public string TelexNumber { get { return GetString("TelexNumber"); } set { Set("TelexNumber", value); } }
        public string TTYTDDTelephoneNumber { get { return GetString("TTYTDDTelephoneNumber"); } set { Set("TTYTDDTelephoneNumber", value); } }
        public string AssistantTelephoneNumber { get { return GetString("AssistantTelephoneNumber"); } set { Set("AssistantTelephoneNumber", value); } }
        public string CompanyMainTelephoneNumber { get { return GetString("CompanyMainTelephoneNumber"); } set { Set("CompanyMainTelephoneNumber", value); } }
        public string BusinessAddress { get { return GetString("BusinessAddress"); } set { Set("BusinessAddress", value); } }
        public string BusinessAddressStreet { get { return GetString("BusinessAddressStreet"); } set { Set("BusinessAddressStreet", value); } }
        public string BusinessAddressCity { get { return GetString("BusinessAddressCity"); } set { Set("BusinessAddressCity", value); } }
        public string BusinessAddressState { get { return GetString("BusinessAddressState"); } set { Set("BusinessAddressState", value); } }
        public string BusinessAddressPostalCode { get { return GetString("BusinessAddressPostalCode"); } set { Set("BusinessAddressPostalCode", value); } }
        public string BusinessAddressCountry { get { return GetString("BusinessAddressCountry"); } set { Set("BusinessAddressCountry", value); } }
        public string HomeAddress { get { return GetString("HomeAddress"); } set { Set("HomeAddress", value); } }
        public string HomeAddressStreet { get { return GetString("HomeAddressStreet"); } set { Set("HomeAddressStreet", value); } }
        public string HomeAddressCity { get { return GetString("HomeAddressCity"); } set { Set("HomeAddressCity", value); } }
        public string HomeAddressState { get { return GetString("HomeAddressState"); } set { Set("HomeAddressState", value); } }
        public string HomeAddressPostalCode { get { return GetString("HomeAddressPostalCode"); } set { Set("HomeAddressPostalCode", value); } }
        public string HomeAddressCountry { get { return GetString("HomeAddressCountry"); } set { Set("HomeAddressCountry", value); } }
        public string OtherAddress { get { return GetString("OtherAddress"); } set { Set("OtherAddress", value); } }
        public string OtherAddressStreet { get { return GetString("OtherAddressStreet"); } set { Set("OtherAddressStreet", value); } }
        public string OtherAddressCity { get { return GetString("OtherAddressCity"); } set { Set("OtherAddressCity", value); } }
        public string OtherAddressState { get { return GetString("OtherAddressState"); } set { Set("OtherAddressState", value); } }
        public string OtherAddressPostalCode { get { return GetString("OtherAddressPostalCode"); } set { Set("OtherAddressPostalCode", value); } }
        public string OtherAddressCountry { get { return GetString("OtherAddressCountry"); } set { Set("OtherAddressCountry", value); } }
        public string WebPage { get { return GetString("WebPage"); } set { Set("WebPage", value); } }
        public string BusinessHomePage { get { return GetString("BusinessHomePage"); } set { Set("BusinessHomePage", value); } }
        public string PersonalHomePage { get { return GetString("PersonalHomePage"); } set { Set("PersonalHomePage", value); } }
        public string IMAddress { get { return GetString("IMAddress"); } set { Set("IMAddress", value); } }
        public string User1 { get { return GetString("User1"); } set { Set("User1", value); } }
        public string User2 { get { return GetString("User2"); } set { Set("User2", value); } }
        public string User3 { get { return GetString("User3"); } set { Set("User3", value); } }
        public string User4 { get { return GetString("User4"); } set { Set("User4", value); } }
        public DateTime Birthday { get { var d = Get<DateTime>("Birthday"); return d == default(DateTime) ? OutlookHost.NoDate : d; } set { Set("Birthday", value); } }
        public DateTime Anniversary { get { var d = Get<DateTime>("Anniversary"); return d == default(DateTime) ? OutlookHost.NoDate : d; } set { Set("Anniversary", value); } }
    }

    /// <summary>An Outlook message.</summary>
    internal class HostMail : ItemBase, MailItem
    {
        readonly Recipients recipients;

        internal HostMail(OutlookHost host) : base(host, "IPM.Note")
        {
            recipients = new Recipients(this);
        }

        public override OlObjectClass Class { get { return OlObjectClass.olMail; } }
        public Recipients Recipients { get { return recipients; } }

        /// <summary>The HTML body; setting it also makes the body format HTML and the plain body its text.</summary>
        public string HTMLBody
        {
            get { return GetString("HTMLBody") ?? ""; }
            set
            {
                Set("HTMLBody", value);
                Set("BodyFormat", OlBodyFormat.olFormatHTML);
                // The plain Body here is the HTML with every tag removed by a regular expression,
                // so entities such as &amp; stay as written and line breaks from block tags are
                // lost. Outlook instead turns the HTML into readable text.
                Set("Body", System.Text.RegularExpressions.Regex.Replace(value ?? "", "<[^>]*>", ""));
            }
        }

        public OlBodyFormat BodyFormat { get { return Get<OlBodyFormat>("BodyFormat"); } set { Set("BodyFormat", value); } }
        public string To { get { return recipients.Names(OlMailRecipientType.olTo); } set { recipients.SetNames(OlMailRecipientType.olTo, value); } }
        public string CC { get { return recipients.Names(OlMailRecipientType.olCC); } set { recipients.SetNames(OlMailRecipientType.olCC, value); } }
        public string BCC { get { return recipients.Names(OlMailRecipientType.olBCC); } set { recipients.SetNames(OlMailRecipientType.olBCC, value); } }
        public string SenderName { get { return GetString("SenderName") ?? ""; } set { Set("SenderName", value); } }
        public string SenderEmailAddress { get { return GetString("SenderEmailAddress") ?? ""; } set { Set("SenderEmailAddress", value); } }
        public DateTime ReceivedTime { get { var d = Get<DateTime>("ReceivedTime"); return d == default(DateTime) ? OutlookHost.NoDate : d; } internal set { Set("ReceivedTime", value); } }
        public DateTime SentOn { get { var d = Get<DateTime>("SentOn"); return d == default(DateTime) ? OutlookHost.NoDate : d; } internal set { Set("SentOn", value); } }
        public bool Sent { get { return Get<bool>("Sent"); } internal set { Set("Sent", value); } }
        public bool UnRead { get { return Get<bool>("UnRead"); } set { Set("UnRead", value); } }

        public void Send()
        {
            if (Sent) throw new COMException("The item has been moved or deleted.", unchecked((int)0x8004010A));
            if (!RaiseSend()) return;
            Host.SendMail(this);
        }
    }
}
