/*
 * Exposes a log entry's time stamp, category and message as read-only properties. GetSafeString
 * returns an empty string for a null array, an index past the end or a null element, and it can
 * wrap the text in bold tags.
 */
using System;
using MelsaRa.AutoBackup.LibEngine.Logic;
using MelsaRa.Shared.Lib.UI.MVVM;

namespace MelsaRa.AutoBackup.LibEngine.ViewModel;

public class LogEntryViewModel: ObservableObject
{
    public LogEntry LogEntry { get; private set; }
    public DateTime TimeStamp => LogEntry.TimeStamp;
    public CategoryType Category => LogEntry.Category;
    public string Message => LogEntry.Message;
        
    private static string GetSafeString(string[] text, int index, bool emphasize=false)
    {
        if (text is null || index >= text.Length)
            return "";
        if (text[index] is null)
            return "";
        return emphasize ? "<b>"+text[index]+"</b>" : text[index];
    }
    
    public LogEntryViewModel(LogEntry logEntry)
    {
        LogEntry = logEntry;
    }
}
