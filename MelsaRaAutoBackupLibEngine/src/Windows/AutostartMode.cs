namespace MelsaRa.AutoBackup.LibEngine.Windows;

/// <summary>Where the application's start entry is registered.</summary>
public enum AutostartMode
{
    /// <summary>No start entry.</summary>
    Disabled,

    /// <summary>User registry run key - starts at this user's next sign-in, in their session.</summary>
    CurrentUser,

    /// <summary>Machine registry run key - starts at any user's sign-in. Machine-wide; writing it needs administrator rights.</summary>
    AllUsers,
}
