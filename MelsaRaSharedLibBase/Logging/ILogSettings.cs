namespace MelsaRa.Shared.Lib.Base.Logging
{
    /// <summary>The log settings a settings page shows and changes.</summary>
    public interface ILogSettings
    {
        bool LogEnabled { get; set; }
        bool HasDiagnosticLog { get; }
        bool DiagnosticLogEnabled { get; set; }
        string DiagnosticLogLocation { get; }
    }
}
