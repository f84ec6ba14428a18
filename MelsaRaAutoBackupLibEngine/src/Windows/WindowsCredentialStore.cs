/*
 * Stores user names and secrets by key: on Windows as generic credentials in the Credential
 * Manager, on any other system in a process-wide in-memory dictionary that is lost when the
 * process ends. TryRead, Write and Delete each check the platform first and then take one of the
 * two paths. On Windows the CREDENTIAL struct carries values in both directions, to CredWrite and
 * back from CredRead. Secrets are kept as UTF-16 bytes, so a secret's byte count is twice its
 * character count.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;

namespace MelsaRa.AutoBackup.LibEngine.Windows
{
    /// <summary>
    /// User names and secrets kept by key: in the Windows Credential Manager (generic
    /// credentials of the current user), elsewhere only in memory for the life of the process.
    /// </summary>
    public static class WindowsCredentialStore
    {
        /// <summary>
        /// Generic credential type, used by read, write and delete alike, so a key written here is
        /// found only under this type.
        /// </summary>
        private const int CredTypeGeneric = 1;
        /// <summary>
        /// Keeps the credential on this computer beyond the current logon session.
        /// </summary>
        private const int CredPersistLocalMachine = 2;

        /// <summary>
        /// Keys match without regard to case, so "\\Srv\Share" and "\\srv\share" share one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (string User, string Secret)> Memory =
            new ConcurrentDictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the credential kept under <paramref name="key"/>; false, with both values
        /// empty, when there is none.
        /// </summary>
        public static bool TryRead(string key, out string user, out string secret)
        {
            // Both outputs are cleared before any return, so every false result leaves them empty.
            user = "";
            secret = "";
            if (string.IsNullOrEmpty(key))
                return false;
            if (!OperatingSystem.IsWindows())
            {
                if (!Memory.TryGetValue(key, out var entry))
                    return false;
                (user, secret) = entry;
                return true;
            }
            // A missing credential or a failed read both yield false.
            if (!CredRead(key, CredTypeGeneric, 0, out IntPtr handle))
                return false;
            try
            {
                // The struct's strings are copied into managed memory here, before CredFree
                // releases the native buffer in the finally block.
                CREDENTIAL cred = Marshal.PtrToStructure<CREDENTIAL>(handle);
                user = cred.UserName ?? "";
                // The blob size counts bytes and the secret is UTF-16, so it is halved for
                // characters: a 10-byte blob gives 5 characters. An empty blob leaves the secret
                // empty.
                if (cred.CredentialBlob != IntPtr.Zero && cred.CredentialBlobSize > 0)
                    secret = Marshal.PtrToStringUni(cred.CredentialBlob, cred.CredentialBlobSize / 2);
                return true;
            }
            finally
            {
                CredFree(handle);
            }
        }

        /// <summary>
        /// Keeps <paramref name="user"/> and <paramref name="secret"/> under
        /// <paramref name="key"/>, replacing what was there.
        /// </summary>
        public static void Write(string key, string user, string secret)
        {
            // Unlike TryRead and Delete, which quietly do nothing, a write without a key throws.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("A credential needs a key.", nameof(key));
            if (!OperatingSystem.IsWindows())
            {
                // Null user or secret is stored as an empty string; any earlier entry is replaced.
                Memory[key] = (user ?? "", secret ?? "");
                return;
            }
            byte[] blob = Encoding.Unicode.GetBytes(secret ?? "");
            // At least one byte is allocated, so an empty secret still passes a buffer, with a
            // size of zero.
            IntPtr blobPtr = Marshal.AllocHGlobal(Math.Max(blob.Length, 1));
            try
            {
                Marshal.Copy(blob, 0, blobPtr, blob.Length);
                var cred = new CREDENTIAL
                {
                    Type = CredTypeGeneric,
                    TargetName = key,
                    UserName = user ?? "",
                    CredentialBlob = blobPtr,
                    CredentialBlobSize = blob.Length,
                    Persist = CredPersistLocalMachine,
                };
                // SetLastError on the import makes the Win32 error code available for the
                // exception.
                if (!CredWrite(ref cred, 0))
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                // The buffer is freed whether or not the write succeeded.
                Marshal.FreeHGlobal(blobPtr);
            }
        }

        /// <summary>Removes the credential kept under <paramref name="key"/>, if any.</summary>
        public static void Delete(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            if (!OperatingSystem.IsWindows())
            {
                Memory.TryRemove(key, out _);
                return;
            }
            // The result is ignored, so deleting a key with no credential has no effect and raises
            // nothing.
            CredDelete(key, CredTypeGeneric, 0);
        }

        /// <summary>
        /// Field order and types must match the native credential layout, or reads and writes put
        /// values in the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string? Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string? TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, int type, int reservedFlag, out IntPtr credential);

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref CREDENTIAL credential, int flags);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);
    }
}
