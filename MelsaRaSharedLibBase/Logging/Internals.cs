namespace MelsaRa.Shared.Lib.Base.Logging
{
    /// <summary>Holds the process-wide diagnostic log; null means logging is off.</summary>
    public static class Internals
    {
        public static Log? Log { get; set; }
    }
}
