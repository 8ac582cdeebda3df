using System;
using System.Diagnostics;
using System.IO;
using NLog;
using Process = System.Diagnostics.Process;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;

namespace Ralsalio
{
    public static class Util
    {
        /// <summary>
        /// NLog logger named after this class.
        /// </summary>
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Throws FileNotFoundException carrying the path when the file is missing; otherwise
        /// returns the whole file, and File.ReadAllText detects the encoding from a byte order mark
        /// and falls back to UTF-8.
        /// </summary>
        public static string FileContents(string Path)
        {
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException(string.Format("File '{0}' not found! Cannot load Card collection/deck", Path), Path);
            }

            // Load existing deck template
            string templateCode = "";
            if (File.Exists(Path))
            {
                templateCode = File.ReadAllText(Path);
            }

            return templateCode;
        }

        /// <summary>
        /// Maps a help context name to a URL and opens it; "About" and any unrecognised context do
        /// nothing.
        /// </summary>
        public static void Help(string Context)
        {
            switch (Context)
            {
                case "Tutorials":
                    NetUtil.NavigateUrl(Env.UrlTutorials);
                    break;
                
                case "Support":
                    NetUtil.NavigateUrl(Env.UrlSupport);
                    break;

                case "About":
                    // Do nothing
                break;

                case "Forum":
                    NetUtil.NavigateUrl(Env.UrlPlusForum);
                    break;

                case "Feedback":
                    NetUtil.NavigateUrl(Settings.UserSettings.UrlFeedback);
                    break;

                case "Update":
                    // The assembly version is appended straight after the base URL with no
                    // separator, so the configured URL must already end where the version belongs.
                    NetUtil.NavigateUrl(string.Format("{0}{1}", Env.UrlSoftwareUpdate, About.Current.AssemblyVersion));
                    break;

                case "Create Card":
                    NetUtil.NavigateUrl(string.Format("{0}{1}", Env.UrlCreateCard, About.Current.AssemblyVersion));
                    break;

                case "Business Directory":
                    NetUtil.NavigateUrl(Env.UrlBusinessDirectory);
                    break;
            }
        }

        /// <summary>
        /// Returns false without starting anything when the file does not exist; otherwise it hands
        /// a file URI to the shell so the associated application opens the document.
        /// </summary>
        public static bool OpenDocument(string Path)
        {
            if (!File.Exists(Path))
            {
                return false;
            }

            string uri = Path.StartsWith("file:///") ? Path : string.Format("file:///{0}", Path);
            Process.Start(uri);

            return true;
        }

        /// <summary>
        /// Returns false for a missing directory; otherwise the shell opens the folder itself.
        /// </summary>
        public static bool OpenFolder(string Path)
        {
            if (!Directory.Exists(Path))
            {
                return false;
            }

            Process.Start(Path);

            return true;
        }

        /// <summary>
        /// Copies the characters one by one into a new SecureString that is left writable, unlike
        /// the read-only results of Unprotect.
        /// </summary>
        public static SecureString ToSecureString(this string Secret)
        {
            if (Secret == null) throw new ArgumentNullException("Secret");

            var result = new SecureString();
            foreach (var c in Secret)
            {
                result.AppendChar(c);
            }
            return result;
        }

        /// <summary>
        /// Produces an ordinary managed string from the secret; the unmanaged copy used along the
        /// way is zeroed and freed in the finally block.
        /// </summary>
        public static string ToUnsecureString(this SecureString SecureSecret)
        {
            if (SecureSecret == null)
            {
                throw new ArgumentNullException("SecureSecret");
            }

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(SecureSecret);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Same steps as the string overload, but the secret is read from a SecureString and the
        /// Base64 result is wrapped back into a SecureString.
        /// </summary>
        public static SecureString Protect(this SecureString SecureSecret)
        {
            if (SecureSecret == null)
            {
                throw new ArgumentNullException("SecureSecret");
            }

            IntPtr unmanagedString = Marshal.SecureStringToCoTaskMemUnicode(SecureSecret);
            try
            {
                char[] chars = new char[SecureSecret.Length];
                Marshal.Copy(unmanagedString, chars, 0, SecureSecret.Length);

                byte[] stringBytes = Encoding.Unicode.GetBytes(chars);
                // CurrentUser scope with no extra entropy means only the same Windows user account
                // can unprotect these bytes.
                byte[] protectedBytes = ProtectedData.Protect(stringBytes, null, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(protectedBytes).ToSecureString();
            }
            finally
            {
                Marshal.ZeroFreeCoTaskMemUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Encodes the secret as UTF-16, protects it with DPAPI and returns Base64 text that
        /// Unprotect(string) can reverse.
        /// </summary>
        public static string Protect(this string Secret)
        {
            if (Secret == null)
            {
                throw new ArgumentNullException("Secret");
            }

            IntPtr unmanagedString = Marshal.StringToCoTaskMemUni(Secret);
            try
            {
                char[] chars = new char[Secret.Length];
                Marshal.Copy(unmanagedString, chars, 0, Secret.Length);

                byte[] stringBytes = Encoding.Unicode.GetBytes(chars);
                byte[] protectedBytes = ProtectedData.Protect(stringBytes, null, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(protectedBytes);
            }
            finally
            {
                Marshal.ZeroFreeCoTaskMemUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Returns an empty SecureString for empty input, for input that decodes to no bytes, or
        /// when DPAPI raises CryptographicException, for example under another user or with
        /// corrupted data. A null argument still throws, because only CryptographicException is
        /// caught, and invalid Base64 raises FormatException from Convert.
        /// </summary>
        public static SecureString Unprotect(this SecureString SecureSecret)
        {
            SecureString SS = new SecureString();

            try
            {
                if (SecureSecret == null)
                {
                    throw new ArgumentNullException("SecureSecret");
                }

                if (SecureSecret.Length <= 0)
                {
                    return new SecureString();
                }

                var chars = Convert.FromBase64String(SecureSecret.ToUnsecureString());

                if (chars.Length <= 0)
                {
                    return new SecureString();
                }

                byte[] bytesDecrypted = ProtectedData.Unprotect(chars, null, DataProtectionScope.CurrentUser);

                int nByteCount = Encoding.Unicode.GetCharCount(bytesDecrypted);
                // When the decrypted text holds no characters the width is set to 0 rather than
                // dividing by zero, and the loop below then runs no times.
                int nBytesPerChar = nByteCount == 0 ? 0 : bytesDecrypted.Length / nByteCount;

                for (int iChar = 0; iChar < nByteCount; iChar++)
                {
                    // Each char is the UTF-16 code unit in its own slice of nBytesPerChar bytes,
                    // so for UTF-16 text of 6 bytes that decodes to 3 chars the slices are 2 bytes
                    // wide at offsets 0, 2 and 4. Taken unit by unit, surrogate pairs stay whole.
                    SS.AppendChar((char)BitConverter.ToUInt16(bytesDecrypted, iChar * nBytesPerChar));
                }

                // Read-only, so callers cannot alter the recovered secret.
                SS.MakeReadOnly();
            }
            catch (CryptographicException)
            {
                // Unable to unprotect
                return new SecureString();
            }

            return SS;
        }

        /// <summary>
        /// Reverses Protect(string), with the same empty-result cases: empty input, no decoded
        /// bytes, or a CryptographicException; null and invalid Base64 still throw.
        /// </summary>
        public static SecureString Unprotect(this string Secret)
        {
            SecureString SS = new SecureString();

            try
            {
                if (Secret == null)
                {
                    throw new ArgumentNullException("Secret");
                }

                if (Secret.Length <= 0)
                {
                    return new SecureString();
                }

                var chars = Convert.FromBase64String(Secret);

                if (chars.Length <= 0)
                {
                    return new SecureString();
                }

                byte[] bytesDecrypted = ProtectedData.Unprotect(chars, null, DataProtectionScope.CurrentUser);

                int nByteCount = Encoding.Unicode.GetCharCount(bytesDecrypted);
                int nBytesPerChar = nByteCount == 0 ? 0 : bytesDecrypted.Length / nByteCount;

                for (int iChar = 0; iChar < nByteCount; iChar++)
                {
                    SS.AppendChar((char)BitConverter.ToUInt16(bytesDecrypted, iChar * nBytesPerChar));
                }

                SS.MakeReadOnly();
            }
            catch (CryptographicException)
            {
                // Unable to unprotect
                return new SecureString();
            }

            return SS;
        }

        /// <summary>
        /// Compares after trimming both sides, so " a " equals "a" and two nulls are equal, but
        /// null never equals "" because only non-null values are trimmed.
        /// </summary>
        public static bool TrimmedAreEqual(string a, string b)
        {
            string a1 = a == null ? null : a.Trim();
            string b1 = b == null ? null : b.Trim();
            return (a1 == b1);
        }

        public static string UnicodeEscape(this string Source)
        {
            var sb = new System.Text.StringBuilder(Source);

            // Collect matches before replacing
            var EmojiUnicodeStrings = new System.Collections.Generic.List<string>();
            for (int i = 0; i < Source.Length; i++)
            {
                // split apart char per str from the original source string
                var str = Source.Substring(i, 1);
                // A lone surrogate taken by Substring encodes to the 3-byte replacement character,
                // so each half of a surrogate pair qualifies and gets its own escape.
                int numBytes = System.Text.Encoding.UTF8.GetBytes(str).Length;

                if (numBytes > 1 && !EmojiUnicodeStrings.Contains(str))
                {
                    EmojiUnicodeStrings.Add(str);
                }
            }

            // Replace all the matches
            foreach (string matchStr in EmojiUnicodeStrings)
            {
                if (matchStr.Length > 0)
                {
                    sb.Replace(matchStr, String.Format("\\u{0}", ((int)matchStr[0]).ToString("X4").ToLower()));
                }
            }

            // return the string
            return sb.ToString();
        }
    }
}
