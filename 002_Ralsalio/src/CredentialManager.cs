/*
 * Stores and retrieves one secret string per target key in the Windows credential store through
 * the CredWriteW, CredReadW and CredFree functions of Advapi32. WriteCred converts a managed
 * Credential into the native NativeCredential layout and passes it to CredWrite as a generic
 * credential persisted on the local machine. ReadCred receives a native pointer from CredRead and
 * wraps it in a CriticalCredentialHandle, which frees it with CredFree on dispose. It then copies
 * the secret back out as UTF-16 text. Failures surface as exceptions carrying the Win32 error
 * code, except a missing credential, which reads as null.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices.ComTypes;

namespace Ralsalio
{
    // This class is used to allow the secure read/write of the username/password 
    // based on the Windows Credential API  
    class CredentialManager
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the failure code, which is why
        /// callers fetch it straight after each call.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        static private extern bool CredRead(string target, CRED_TYPE type, int reservedFlag, out IntPtr CredentialPtr);

        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        static private extern bool CredWrite([In] ref NativeCredential userCredential, [In] UInt32 flags);

        [DllImport("Advapi32.dll", EntryPoint = "CredFree", SetLastError = true)]
        static private extern bool CredFree([In] IntPtr cred);

        /// <summary>
        /// Values match the Win32 CRED_PERSIST constants; only the local-machine value is used when
        /// writing.
        /// </summary>
        private enum CRED_PERSIST : uint
        {
            CRED_PERSIST_SESSION = 1,
            CRED_PERSIST_LOCAL_MACHINE = 2,
            CRED_PERSIST_ENTERPRISE = 3
        }

        /// <summary>
        /// Values match the Win32 CRED_TYPE constants; reads and writes both use the generic type,
        /// so ReadCred looks a key up only under that type.
        /// </summary>
        private enum CRED_TYPE : uint
        {
            CRED_TYPE_GENERIC = 1,
            CRED_TYPE_DOMAIN_PASSWORD = 2,
            CRED_TYPE_DOMAIN_CERTIFICATE = 3,
            CRED_TYPE_DOMAIN_VISIBLE_PASSWORD = 4,
        }

        /// <summary>
        /// Sequential layout with fields in this exact order mirrors the native credential
        /// structure that CredRead returns and CredWrite takes; reordering or retyping a field
        /// corrupts the marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeCredential
        {
            public UInt32 Flags;
            public CRED_TYPE Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public UInt32 CredentialBlobSize;
            public IntPtr CredentialBlob;
            public UInt32 Persist;
            public UInt32 AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;

            /// <summary>
            /// Copies the target, the secret and the current Windows user name into unmanaged
            /// UTF-16 strings. The blob size is taken from cred rather than recomputed, so it must
            /// be the secret's byte count.
            /// </summary>
            internal static NativeCredential GetNativeCredential(Credential cred)
            {
                NativeCredential ncred = new NativeCredential();
                ncred.AttributeCount = 0;
                ncred.Attributes = IntPtr.Zero;
                ncred.Comment = IntPtr.Zero;
                ncred.TargetAlias = IntPtr.Zero;
                ncred.Type = CRED_TYPE.CRED_TYPE_GENERIC;
                ncred.Persist = (UInt32)CRED_PERSIST.CRED_PERSIST_LOCAL_MACHINE;
                ncred.CredentialBlobSize = cred.CredentialBlobSize;
                ncred.TargetName = Marshal.StringToCoTaskMemUni(cred.TargetName);
                ncred.CredentialBlob = Marshal.StringToCoTaskMemUni(cred.CredentialBlob);
                ncred.UserName = Marshal.StringToCoTaskMemUni(System.Environment.UserName);
                return ncred;
            }
        }


        // Write of the username & password with the generic type 
        static public int WriteCred(string key, string secret)
        {
            // Generate unicode of secret message 
            byte[] byteArray = System.Text.Encoding.Unicode.GetBytes(secret);
            // UTF-16 uses two bytes per character, so 256 characters (512 bytes) pass and 257
            // characters (514 bytes) are rejected before anything is written.
            if (byteArray.Length > 512)
            {
                throw new ArgumentOutOfRangeException("The secret message has exceeded 512 bytes.");
            }

            // Get the native credential object 
            NativeCredential ncred = NativeCredential.GetNativeCredential(new Credential()
            {
                TargetName = key,
                CredentialBlob = secret,
                CredentialBlobSize = (uint)Encoding.Unicode.GetBytes(secret).Length,
                AttributeCount = 0,
                Attributes = IntPtr.Zero,
                Comment = null,
                TargetAlias = null,
                Type = CRED_TYPE.CRED_TYPE_GENERIC,
                Persist = CRED_PERSIST.CRED_PERSIST_LOCAL_MACHINE
            });
            {
                // Write the info into the CredMan storage. 
                bool written = CredWrite(ref ncred, 0);
                // Read immediately after the call so that no later interop call overwrites the
                // error code.
                int lastError = Marshal.GetLastWin32Error();
                if (written)
                {
                    // A return of 0 is the only success value; every failure throws instead.
                    return 0;
                }
                else
                {
                    string message = string.Format("CredWrite failed with the error code {0}.", lastError);
                    throw new System.Exception(message);
                }
            }
        }

        // Read the secret from Windows Credential Storage 
        static public string ReadCred(string key)
        {
            IntPtr nCredPtr;
            string castSecret = null;

            // On success nCredPtr points to memory owned by the credential API, which the handle
            // below frees.
            bool read = CredRead(key, CRED_TYPE.CRED_TYPE_GENERIC, 0, out nCredPtr);
            int lastError = Marshal.GetLastWin32Error();
            if (read)
            {
                // The using block disposes the handle, releasing the native buffer through
                // CredFree even if copying throws; the secret is copied into a managed string
                // first.
                using (CriticalCredentialHandle critCred = new CriticalCredentialHandle(nCredPtr))
                {
                    Credential cred = critCred.GetCredential();
                    castSecret = cred.CredentialBlob;
                }
            }
            else
            {
                // 1168 is the Win32 ERROR_NOT_FOUND code, returned when no credential exists for
                // the key.
                if (lastError == 1168)
                {
                    // No such credential
                    return null;
                }

                string message = string.Format("ReadCred failed with the error code {0}.", lastError);
                throw new System.Exception(message);
            }

            return castSecret;
        }

        /// <summary>
        /// Managed mirror of the native structure, with strings in place of pointers; it carries
        /// data between the callers and the conversion code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct Credential
        {
            public UInt32 Flags;
            public CRED_TYPE Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public UInt32 CredentialBlobSize;
            public string CredentialBlob;
            public CRED_PERSIST Persist;
            public UInt32 AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        /// <summary>
        /// Owns the pointer that CredRead returns; a zero or minus-one pointer counts as invalid.
        /// </summary>
        sealed private class CriticalCredentialHandle : CriticalHandleZeroOrMinusOneIsInvalid
        {
            // Set the handle.
            internal CriticalCredentialHandle(IntPtr preexistingHandle)
            {
                SetHandle(preexistingHandle);
            }

            internal Credential GetCredential()
            {
                if (!IsInvalid)
                {
                    // Get the Credential from the mem location 
                    NativeCredential ncred = (NativeCredential)Marshal.PtrToStructure(handle, typeof(NativeCredential));

                    // Create a managed Credential type and fill it with data from the native counterpart. 
                    Credential cred = new Credential();
                    cred.CredentialBlobSize = ncred.CredentialBlobSize;
                    // CredentialBlobSize is in bytes and the blob is UTF-16, so the size is halved
                    // to get a character count: a 10-byte blob yields 5 characters.
                    cred.CredentialBlob = Marshal.PtrToStringUni(ncred.CredentialBlob, (int)ncred.CredentialBlobSize / 2);
                    cred.UserName = Marshal.PtrToStringUni(ncred.UserName);
                    cred.TargetName = Marshal.PtrToStringUni(ncred.TargetName);
                    cred.TargetAlias = Marshal.PtrToStringUni(ncred.TargetAlias);
                    cred.Type = ncred.Type;
                    cred.Flags = ncred.Flags;
                    cred.Persist = (CRED_PERSIST)ncred.Persist;

                    return cred;
                }
                else
                {
                    throw new InvalidOperationException("Invalid CriticalHandle!");
                }
            }

            // Release the credential memory through CredFree.
            override protected bool ReleaseHandle()
            {
                // If the handle was set, free it. Return success.
                if (!IsInvalid)
                {
                    // Free the handle then invalidated it.
                    CredFree(handle);
                    // Marking the handle invalid keeps the buffer from being freed a second time.
                    SetHandleAsInvalid();

                    return true;
                }

                // Return false. 
                return false;
            }
        }
    }
}
