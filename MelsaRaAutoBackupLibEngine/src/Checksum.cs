/*
 * Compares two files by content: each file is streamed through SHA-256, and the two uppercase hex
 * digests are compared as strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MelsaRa.AutoBackup.LibEngine;

public static class CheckSum
{
    public static bool AreFilesIdentical(string file1, string file2) => GetChecksum(file1) == GetChecksum(file2);

    public static String GetChecksum(string file)
    {
        using FileStream fileStream = File.OpenRead(file);
        using SHA256 sHA256 = SHA256.Create();
        // BitConverter produces dash-separated pairs such as "0A-FF"; removing the dashes leaves a
        // 64-character hex string.
        return BitConverter.ToString(sHA256.ComputeHash(fileStream)).Replace("-","");
    }
}
