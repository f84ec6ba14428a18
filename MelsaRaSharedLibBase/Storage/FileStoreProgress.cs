namespace MelsaRa.Shared.Lib.Base.Storage
{
    /// <summary>Progress of one transfer; returning false stops it.</summary>
    public delegate bool FileStoreProgress(long transferred, long total);
}
