namespace MelsaRa.Shared.Lib.Install;

/// <summary>The bytes on the wire are not a manifest this client can accept - see <see cref="Error"/>.</summary>
public sealed class ToolManifestException : Exception
{
    public ToolManifestException(ToolManifestError error, string message)
        : base(message)
    {
        // Error tells a rejected manifest's cause; TryFetchManifestAsync logs it alongside the
        // message.
        Error = error;
    }

    public ToolManifestError Error { get; }
}
