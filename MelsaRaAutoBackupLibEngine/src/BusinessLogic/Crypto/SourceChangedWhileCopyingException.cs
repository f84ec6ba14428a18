using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>The source file grew or shrank while it was being encrypted.</summary>
    public sealed class SourceChangedWhileCopyingException : IOException
    {
        public SourceChangedWhileCopyingException(string message) : base(message) { }
    }
}
