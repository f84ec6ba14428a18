using System;

namespace MelsaRa.AutoBackup.LibEngine.Logic;

/// <summary>
/// An individual entry in the log file.
/// </summary>
public class LogEntry
{
    /// <summary>
    /// CategoryType is defined outside this file.
    /// </summary>
    public CategoryType Category { get; set; }
    public DateTime TimeStamp { get; set; }
    public string Message { get; set; } = String.Empty;
}
