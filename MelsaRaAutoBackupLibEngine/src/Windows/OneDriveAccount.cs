/*
 * Holds one OneDrive account's display name, path and business flag; both strings start empty
 * rather than null.
 */
namespace MelsaRa.AutoBackup.LibEngine.Windows
{
    /// <summary>
    /// A OneDrive account.
    /// </summary>
    public class OneDriveAccount
    {
        public string DisplayName { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
        public bool IsBusiness { get; set; }
    }
}
