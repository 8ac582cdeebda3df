// Stand-in for the Outlook interop type Microsoft.Office.Interop.Outlook.ContactItem (an Outlook
// contact), with the members the code reads. The Outlook host that fills contacts is a separate
// part of this stand-in.
namespace Microsoft.Office.Interop.Outlook
{
    public interface ContactItem
    {
        string FileAs { get; set; }
        string Email1DisplayName { get; set; }
        string Email2DisplayName { get; set; }
        string Email3DisplayName { get; set; }
    }
}
