namespace MelsaRa.Shared.Lib.Support
{
    /// <summary>Drive encryption state of a volume; the default value means it could not be determined.</summary>
    public enum VolumeEncryptionStatus
    {
        Unknown = 0,
        NotEncrypted,
        Encrypted,
        EncryptionInProgress,
        DecryptionInProgress
    }
}
