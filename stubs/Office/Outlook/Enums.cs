// Stand-in for the enumerations of the Outlook interop assembly (Microsoft.Office.Interop.Outlook)
// that the add-in uses: item types, attachment types, window states, category colours, default
// folders, user property types, inspector close modes and object classes.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6
    }

    public enum OlWindowState
    {
        olMaximized = 0,
        olMinimized = 1,
        olNormalWindow = 2
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2
    }

    /// <summary>
    /// This stub has only these default folders, unlike Outlook's enumeration, which has more, such
    /// as the Junk E-mail folder.
    /// </summary>
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13,
        olFolderDrafts = 16
    }

    public enum OlUserPropertyType
    {
        olOutlookInternal = 0,
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
        olDuration = 7,
        olKeywords = 11,
        olPercent = 12,
        olCurrency = 14,
        olFormula = 18,
        olCombination = 19,
        olInteger = 20
    }

    public enum OlCategoryColor
    {
        olCategoryColorNone = -1,
        olCategoryColorRed = 0,
        olCategoryColorOrange = 1,
        olCategoryColorPeach = 2,
        olCategoryColorYellow = 3,
        olCategoryColorGreen = 4,
        olCategoryColorTeal = 5,
        olCategoryColorOlive = 6,
        olCategoryColorBlue = 7,
        olCategoryColorPurple = 8,
        olCategoryColorMaroon = 9,
        olCategoryColorSteel = 10,
        olCategoryColorDarkSteel = 11,
        olCategoryColorGray = 12,
        olCategoryColorDarkGray = 13,
        olCategoryColorBlack = 14,
        olCategoryColorDarkRed = 15,
        olCategoryColorDarkOrange = 16,
        olCategoryColorDarkPeach = 17,
        olCategoryColorDarkYellow = 18,
        olCategoryColorDarkGreen = 19,
        olCategoryColorDarkTeal = 20,
        olCategoryColorDarkOlive = 21,
        olCategoryColorDarkBlue = 22,
        olCategoryColorDarkPurple = 23,
        olCategoryColorDarkMaroon = 24
    }

    public enum OlCategoryShortcutKey
    {
        olCategoryShortcutKeyNone = 0,
        olCategoryShortcutKeyCtrlF2 = 1,
        olCategoryShortcutKeyCtrlF3 = 2,
        olCategoryShortcutKeyCtrlF4 = 3,
        olCategoryShortcutKeyCtrlF5 = 4,
        olCategoryShortcutKeyCtrlF6 = 5,
        olCategoryShortcutKeyCtrlF7 = 6,
        olCategoryShortcutKeyCtrlF8 = 7,
        olCategoryShortcutKeyCtrlF9 = 8,
        olCategoryShortcutKeyCtrlF10 = 9,
        olCategoryShortcutKeyCtrlF11 = 10,
        olCategoryShortcutKeyCtrlF12 = 11
    }

    /// <summary>
    /// This stub has only the classes its objects report, unlike Outlook's enumeration, which has a
    /// value for each of its object types, such as olRecipient.
    /// </summary>
    public enum OlObjectClass
    {
        olApplication = 0,
        olNamespace = 1,
        olFolder = 2,
        olExplorer = 34,
        olInspector = 35,
        olMail = 43,
        olContact = 40,
        olAttachment = 5,
        olStore = 184
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlBodyFormat
    {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public enum OlSensitivity
    {
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2,
        olConfidential = 3
    }

    public enum OlMarkInterval
    {
        olMarkToday = 0,
        olMarkTomorrow = 1,
        olMarkThisWeek = 2,
        olMarkNextWeek = 3,
        olMarkNoDate = 4,
        olMarkComplete = 5
    }

    public enum OlExchangeStoreType
    {
        olPrimaryExchangeMailbox = 0,
        olExchangeMailbox = 1,
        olExchangePublicFolder = 2,
        olNotExchange = 3,
        olAdditionalExchangeMailbox = 4
    }

    public enum OlAccountType
    {
        olExchange = 0,
        olImap = 1,
        olPop3 = 2,
        olHttp = 3,
        olEas = 4,
        olOtherAccount = 5
    }
}
