namespace MelsaRa.Shared.Lib.Install;

/// <summary>Reads facts from a PE (Windows executable) file's headers.</summary>
public static class PortableExecutable
{
    /// <summary>
    /// The machine the file is built for, from its COFF header; null when the file is no readable
    /// PE file or is built for another machine.
    /// </summary>
    public static ToolArchitecture? TryReadArchitecture(string path)
    {
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var reader = new global::System.Reflection.PortableExecutable.PEReader(stream);
            return reader.PEHeaders.CoffHeader.Machine switch
            {
                global::System.Reflection.PortableExecutable.Machine.I386 => ToolArchitecture.X86,
                global::System.Reflection.PortableExecutable.Machine.Amd64 => ToolArchitecture.X64,
                global::System.Reflection.PortableExecutable.Machine.Arm64 => ToolArchitecture.Arm64,
                _ => null,
            };
        }
        catch (Exception)
        {
            // Not a PE file (BadImageFormatException) or not readable.
            return null;
        }
    }
}
