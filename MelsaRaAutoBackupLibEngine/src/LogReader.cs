/*
 * Turns a text log file into LogEntry objects. GetLogEntries waits until the file can be read,
 * reads every line and passes each one to GetFromLine. GetFromLine parses the bracketed time
 * stamp, level and message. Lines that don't fit that layout, and all Debug entries, are left out.
 */
using MelsaRa.AutoBackup.LibEngine.Logic;
using MelsaRa.Shared.Lib.Base.FileEx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace MelsaRa.AutoBackup.LibEngine;

public static class LogReader
{
    public static List<LogEntry> GetLogEntries(string logFilename)
    {
        List<LogEntry> liLogEntries = [];

        // Wait while another thread holds the lock on the log file
        if (LockedFile.WaitForFileToRead(logFilename) == true)
        {
            var strArray = File.ReadAllLines(logFilename, Encoding.Default);

            foreach (var str in strArray)
            {
                // Example: [2014-05-06 12:25:13,453] [3] [INFO] - FenviLio Engine started at 06.05.2014 12:25:13
                LogEntry? logEntry = GetFromLine(str);

                if (logEntry != null)
                {
                    // Only Debug is dropped, so warnings, errors and any unrecognised level all
                    // reach the list.
                    if (logEntry.Category != CategoryType.Debug)
                        liLogEntries.Add(logEntry);
                }
            }
        }

        // The list is empty when the file could not be read or held no matching lines.
        return liLogEntries;
    }

    private static LogEntry? GetFromLine(string line)
    {
        LogEntry? oLogEntry = null;

        // The groups are date, logger (not copied into the entry), level and message; the message
        // may be empty, and " - " must follow the level.
        Regex r = new(@"^\[(?<date>(.+))\] \[(?<logger>(.+))\] \[(?<level>(.+))\] - (?<message>(.*))$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        Match m = r.Match(line);

        // A matching line whose date text is not in the yyyy-MM-dd HH:mm:ss,fff form makes
        // ParseExact throw, and nothing here catches it.
        if (m.Success == true)
        {
            // The time stamp is read in the invariant culture.
            DateTime dtTimeStamp = DateTime.ParseExact(m.Groups["date"].Value, "yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture);

            string strLevel = m.Groups["level"].Value;

            CategoryType level = CategoryType.Debug;

            // The level is trimmed and upper-cased, so " warn " still maps to Warning; any other
            // level, such as FATAL, becomes Info and is kept.
            switch (strLevel.Trim().ToUpperInvariant())
            {
                case "DEBUG":
                    level = CategoryType.Debug;
                    break;
                case "WARN":
                    level = CategoryType.Warning;
                    break;
                case "ERROR":
                    level = CategoryType.Error;
                    break;
                case "INFO":
                default:
                    level = CategoryType.Info;
                    break;
            }

            oLogEntry = new LogEntry
            {
                TimeStamp = dtTimeStamp,
                Category = level,
                Message = m.Groups["message"].Value
            };
        }

        return oLogEntry;
    }
}
