using System;
using System.IO;
using static MelsaRa.Shared.Lib.Base.NativeMethodsPublic;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>
    /// Whole-file encryption on top of <see cref="EncryptingStream"/>: reads a plain source file and
    /// writes its cipher file, reporting progress through a copy callback.
    /// </summary>
    public static class EncryptedFile
    {
        private const int BufferSize = 1024 * 1024;

        /// <summary>Encrypts <paramref name="source"/> into a new temporary file and returns its path (for an upload).</summary>
        public static string EncryptToTempFile(string source, Vault vault, byte[] contentMac, CopyFileCallback? callback, object? state)
        {
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + VaultFormat.FileSuffix);
            try
            {
                Encrypt(source, temp, vault, contentMac, callback, state, null, false);
            }
            catch
            {
                TryDelete(temp);
                throw;
            }
            return temp;
        }

        /// <summary>
        /// Encrypts <paramref name="source"/> to <paramref name="target"/>. The cipher is written to a
        /// temporary name beside the target and moved over it when complete, so a failed run never leaves a
        /// half-written file under the target name.
        /// </summary>
        /// <param name="logicalPath">Path recorded in the encrypted metadata block (null: no metadata).</param>
        /// <param name="keepSourceTime">Gives the target the source's last write time, so a later scan sees it unchanged.</param>
        public static void Encrypt(string source, string target, Vault vault, byte[] contentMac, CopyFileCallback? callback, object? state,
                                   string? logicalPath, bool keepSourceTime)
        {
            var sourceInfo = new FileInfo(source);
            string partial = target + ".partial";
            try
            {
                using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, BufferSize))
                {
                    long length = input.Length;
                    DateTime lastWrite = File.GetLastWriteTimeUtc(source);
                    using var output = new FileStream(partial, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize);
                    using var encrypting = new EncryptingStream(output, vault, length, lastWrite, contentMac,
                                                                leaveOpen: true,
                                                                metadata: logicalPath == null ? null : new FileMetadata(logicalPath));
                    byte[] buffer = new byte[BufferSize];
                    long done = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        encrypting.Write(buffer, 0, read);
                        done += read;
                        if (callback != null && callback(sourceInfo, null, state, length, done) == CopyFileCallbackAction.Cancel)
                            throw new UserCanceledException();
                    }
                    encrypting.Finish();
                }
                File.Move(partial, target, overwrite: true);
                if (keepSourceTime) File.SetLastWriteTimeUtc(target, sourceInfo.LastWriteTimeUtc);
            }
            catch
            {
                TryDelete(partial);
                throw;
            }
        }

        /// <summary>Deletes a file, ignoring every failure.</summary>
        public static void TryDelete(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path)) File.Delete(path);
            }
            catch
            {
                // Best effort: a leftover temporary file is harmless.
            }
        }
    }
}
