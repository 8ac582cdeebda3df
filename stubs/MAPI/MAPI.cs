// Stand-in for SendFileTo.MAPI, the Simple MAPI (MAPI32.dll MAPISendMail) mail-popup wrapper the
// card utilities use to mail card stubs. There is no MAPI here: the "popup" writes the message and
// its attachments to a folder (RALSALIO_MAPI_OUTBOX, or "Ralsalio Outbox" under the temp folder),
// one sub-folder per message holding message.txt and copies of the attached files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SendFileTo
{
    public class MAPI
    {
        private readonly List<string> mAttachments = new List<string>();

        /// <summary>
        /// The folder messages are written to.
        /// </summary>
        private static string OutboxFolder
        {
            get
            {
                string Folder = Environment.GetEnvironmentVariable("RALSALIO_MAPI_OUTBOX");
                return string.IsNullOrEmpty(Folder) ? Path.Combine(Path.GetTempPath(), "Ralsalio Outbox") : Folder;
            }
        }

        public bool AddAttachment(string strAttachmentFileName)
        {
            mAttachments.Add(strAttachmentFileName);
            return true;
        }

        /// <summary>
        /// Writes the message with its attachments (copied at once, as the real popup reads them
        /// when shown); returns 0 like MAPISendMail's SUCCESS_SUCCESS.
        /// </summary>
        public int SendMailPopup(string strSubject, string strBody)
        {
            string Folder = Path.Combine(OutboxFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Folder);

            StringBuilder Message = new StringBuilder();
            Message.AppendLine("Subject: " + strSubject);
            foreach (string Attachment in mAttachments)
            {
                Message.AppendLine("Attachment: " + Path.GetFileName(Attachment));
                File.Copy(Attachment, Path.Combine(Folder, Path.GetFileName(Attachment)), true);
            }
            Message.AppendLine();
            Message.Append(strBody);
            File.WriteAllText(Path.Combine(Folder, "message.txt"), Message.ToString());

            mAttachments.Clear();
            return 0;
        }
    }
}
