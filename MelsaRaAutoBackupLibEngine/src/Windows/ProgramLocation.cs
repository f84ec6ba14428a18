using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using Logging = MelsaRa.Shared.Lib.Base.Logging;
using Config = MelsaRa.Shared.Lib.Base.Config;

namespace MelsaRa.AutoBackup.LibEngine.Windows;

/// <summary>
/// Where this running copy of OO AutoBackup lives, and how it gets to its permanent home.
///
/// <para>
/// The permanent home is %LocalAppData%\Programs\OO Software\OO AutoBackup\. A start from
/// anywhere else can copy the program there and start that copy (see <see cref="Relocate"/>),
/// or hand the start over to a copy that is already there (see <see cref="DecideHandOff"/>).
/// </para>
///
/// <para>
/// The kind of location is decided only from the program's own file and where that file
/// really sits (volume type, known folders).
/// </para>
/// </summary>
public static class ProgramLocation
{
  /// <summary>The file name of the program itself - single file, so this is the only file to move.</summary>
  public const string ExecutableFileName = "OOAutoBackup.exe";

  /// <summary>The Programs folder directly below %LocalAppData%.</summary>
  private const string ProgramsFolderName = "Programs";

  /// <summary>
  /// Shell API for the Downloads folder: %UserProfile%\Downloads is the default, a setup
  /// may have relocated it, and localized Windows installations call it something else.
  /// </summary>
  [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
  private static extern int SHGetKnownFolderPath(ref Guid folderId, uint flags, IntPtr token, out IntPtr path);

  /// <summary>
  /// 0 = none, 1 = start the installed copy, 2 = offer an update of it.
  /// </summary>
  public enum HandOffDecision
  {
    None = 0,
    StartInstalledCopy = 1,
    OfferUpdateOfInstalledCopy = 2
  }

  /// <summary>0 = success, everything else identifies the cause of a failed relocation.</summary>
  public enum RelocationFailure
  {
    None = 0,
    RunningFileUnknown = 1,
    NotASingleFile = 2,
    AlreadyThere = 3,
    TargetNotWritable = 4,
    CopyFailed = 5,
    StartFailed = 6
  }

  /// <summary>Outcome of one relocation attempt (<see cref="Relocate"/>).</summary>
  public sealed class RelocationResult
  {
    /// <summary>The failure cause, <see cref="RelocationFailure.None"/> on success.</summary>
    public RelocationFailure Failure { get; set; }

    /// <summary>True if the copy is in place and started; the original process then shuts down.</summary>
    public bool Succeeded => Failure == RelocationFailure.None;

    /// <summary>The permanent copy, either already present or just copied.</summary>
    public string TargetPath { get; set; } = string.Empty;

    /// <summary>The running program file the copy was taken from.</summary>
    public string SourcePath { get; set; } = string.Empty;

    /// <summary>Diagnostic detail of a <see cref="RelocationFailure.CopyFailed"/> / <see cref="RelocationFailure.StartFailed"/> / <see cref="RelocationFailure.TargetNotWritable"/>.</summary>
    public string Detail { get; set; }

    /// <summary>The old side-by-side configuration came along into the new location.</summary>
    public bool ConfigurationMigrated { get; set; }
  }

  /// <summary>
  /// Folder and volume lookups that <see cref="Classify"/> gets from the caller, so the
  /// classification can be tested without real volumes.
  /// </summary>
  public sealed class LocationProbe
  {
    /// <summary>Real probe for the current process: environment folders plus the live volume type.</summary>
    public static LocationProbe FromEnvironment()
    {
      LocationProbe probe = new LocationProbe();

      // Taken from the live property, so Classify and Relocate agree on one permanent folder.
      probe.PermanentFolder = ProgramLocation.PermanentFolder;

      probe.ProgramFilesFolders = NonEmpty(
          Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
          Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
          Environment.GetEnvironmentVariable("ProgramW6432"));

      probe.DownloadsFolders = NonEmpty(
          KnownDownloadsFolder(),
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"));

      // INetCache is listed both explicitly and through InternetCache so that either spelling
      // counts as temporary; the duplicate is removed by NonEmpty.
      probe.TemporaryFolders = NonEmpty(
          Path.GetTempPath(),
          Environment.GetEnvironmentVariable("TEMP"),
          Environment.GetEnvironmentVariable("TMP"),
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "INetCache"),
          Environment.GetFolderPath(Environment.SpecialFolder.InternetCache));

      // Only this real probe queries volumes; a probe made with new keeps DriveType.Unknown for
      // every path, so volume type never decides.
      probe.DriveTypeOf = ProgramLocation.DriveTypeOfPath;

      return probe;
    }

    /// <summary>
    /// Blank entries are dropped and duplicates removed ignoring case; GetTempPath, TEMP and TMP
    /// often name the same folder.
    /// </summary>
    private static IReadOnlyList<string> NonEmpty(params string[] paths) =>
        paths.Where(path => !string.IsNullOrWhiteSpace(path))
             .Select(path => path)
             .Distinct(StringComparer.OrdinalIgnoreCase)
             .ToList();

    /// <summary>The permanent folder the program wants to run from.</summary>
    public string PermanentFolder { get; set; } = string.Empty;

    /// <summary>Folders that denote an installed program location.</summary>
    public IReadOnlyList<string> ProgramFilesFolders { get; set; } = Array.Empty<string>();

    /// <summary>Folders that denote a download location.</summary>
    public IReadOnlyList<string> DownloadsFolders { get; set; } = Array.Empty<string>();

    /// <summary>Folders that denote a temporary (not persistent) location.</summary>
    public IReadOnlyList<string> TemporaryFolders { get; set; } = Array.Empty<string>();

    /// <summary>Volume type of a path.</summary>
    public Func<string, DriveType> DriveTypeOf { get; set; } = _ => DriveType.Unknown;
  }

  /// <summary>The executable of the file that really is running; <c>null</c> if it cannot be determined.</summary>
  public static string RunningExecutable => Config.Product.ExecutablePath;

  /// <summary>
  /// Permanent home of the program: <c>%LocalAppData%\Programs\OO Software\OO AutoBackup</c>.
  /// </summary>
  public static string PermanentFolder => Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
      ProgramsFolderName,
      "OO Software" + Path.DirectorySeparatorChar + "OO AutoBackup");

  /// <summary>The program file in the permanent location.</summary>
  public static string PermanentExecutable => Path.Combine(PermanentFolder, ExecutableFileName);

  /// <summary>
  /// The program file in the permanent location if it exists; null if there is none or it
  /// cannot be examined.
  /// </summary>
  public static string InstalledExecutable
  {
    get
    {
      try
      {
        string candidate = PermanentExecutable;
        // File.Exists returns false instead of throwing for most faults; the catch covers a
        // failing folder lookup.
        return File.Exists(candidate) ? candidate : null;
      }
      catch (Exception e)
      {
        Logging.Internals.Log?.Debug("ProgramLocation: the permanent location could not be examined: {0}", e.Message);
        return null;
      }
    }
  }

  /// <summary>True if the running file is the one in the permanent location.</summary>
  public static bool RunsFromPermanentLocation => IsSamePath(RunningExecutable, PermanentExecutable);

  // ------------------------------------------------------------------
  //  The kind of the location the running file sits in
  // ------------------------------------------------------------------

  /// <summary>Where the running file sits (<see cref="Classify"/> applied to the running file).</summary>
  public static ProgramLocationKind CurrentKind => Classify(RunningExecutable);

  /// <summary>The running file sits in a volatile location: USB stick, network share, Downloads or a temporary folder.</summary>
  public static bool RunsFromVolatileLocation => IsVolatile(CurrentKind);

  /// <summary>True for the kinds of location the program should not stay in.</summary>
  public static bool IsVolatile(ProgramLocationKind kind)
  {
    switch (kind)
    {
      case ProgramLocationKind.Removable:
      case ProgramLocationKind.Network:
      case ProgramLocationKind.Downloads:
      case ProgramLocationKind.Temporary:
        return true;
      default:
        return false;
    }
  }

  /// <summary>True if the file (by default the running file) sits below the user's profile folder.</summary>
  public static bool IsInsideUserProfile(string executablePath = null)
  {
    string path = executablePath ?? RunningExecutable;
    if (string.IsNullOrWhiteSpace(path))
    {
      return false;
    }
    try
    {
      string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
      // A profile that cannot be resolved counts as not inside, which makes
      // SupportsAllUsersAutostart true.
      return !string.IsNullOrEmpty(profile) && IsInside(Path.GetFullPath(path), profile);
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary>True if the running file sits outside the user's profile folder.</summary>
  public static bool SupportsAllUsersAutostart => !IsInsideUserProfile();

  /// <summary>
  /// The kind of the location the file at <paramref name="executablePath"/> sits in.
  /// The path is made fully qualified first. Unknown means: the path is empty or not a
  /// valid path.
  /// </summary>
  public static ProgramLocationKind Classify(string executablePath, LocationProbe probe = null)
  {
    // Empty input returns before the probe is built, so no environment or shell lookup happens for
    // it.
    if (string.IsNullOrWhiteSpace(executablePath))
    {
      return ProgramLocationKind.Unknown;
    }
    if (probe == null)
    {
      probe = LocationProbe.FromEnvironment();
    }

    string full;
    try
    {
      // An invalid path, such as one with illegal characters, throws here and counts as Unknown.
      full = Path.GetFullPath(executablePath);
    }
    catch (Exception)
    {
      return ProgramLocationKind.Unknown;
    }

    // Volume type is checked before any folder, so a program file on a USB stick or share is
    // Removable or Network even when the path is also inside Downloads or the permanent folder.
    switch (probe.DriveTypeOf(full))
    {
      case DriveType.Removable:
        return ProgramLocationKind.Removable;
      case DriveType.Network:
        return ProgramLocationKind.Network;
    }
    // Order of the folder checks decides overlaps: the permanent folder sits below %LocalAppData%,
    // so it is tested before the temporary folders, and Program Files before Downloads. Reordering
    // changes the kind for such paths.
    if (IsInside(full, probe.PermanentFolder))
    {
      return ProgramLocationKind.Permanent;
    }
    if (probe.ProgramFilesFolders.Any(folder => IsInside(full, folder)))
    {
      return ProgramLocationKind.Installed;
    }
    if (probe.DownloadsFolders.Any(folder => IsInside(full, folder)))
    {
      return ProgramLocationKind.Downloads;
    }
    if (probe.TemporaryFolders.Any(folder => IsInside(full, folder)))
    {
      return ProgramLocationKind.Temporary;
    }
    // Any fully qualified path that matched no known folder and is not on a removable or network
    // volume counts as a place the user picked; this kind is not volatile.
    return ProgramLocationKind.UserChosen;
  }

  // ------------------------------------------------------------------
  //  Relocation
  // ------------------------------------------------------------------

  /// <summary>
  /// Copies the running program into the permanent location and starts that copy. On
  /// success (<see cref="RelocationResult.Succeeded"/>) the caller shuts the original
  /// process down, because two program instances must not run in parallel.
  ///
  /// The copy is started with <c>/RELOCATED:</c> and the path it was copied from.
  ///
  /// A copy that could not be started is removed again - but only if it did not exist
  /// before, so an existing permanent copy is never destroyed.
  /// </summary>
  public static RelocationResult Relocate(IEnumerable<string> args = null)
  {
    RelocationResult result = new RelocationResult
    {
      SourcePath = RunningExecutable ?? string.Empty,
      TargetPath = PermanentExecutable
    };

    // A missing or deleted running file cannot be copied, so it ends here with RunningFileUnknown
    // before any folder is created.
    if (string.IsNullOrWhiteSpace(result.SourcePath) || !File.Exists(result.SourcePath))
    {
      result.Failure = RelocationFailure.RunningFileUnknown;
      Logging.Internals.Log?.Error("ProgramLocation: the running program file could not be determined; no relocation.");
      return result;
    }

    // A copy of a multi-file deployment would not start on its own.
    if (!RecoveryDeployment.IsSingleFileDeployment)
    {
      result.Failure = RelocationFailure.NotASingleFile;
      Logging.Internals.Log?.Warning("ProgramLocation: not a single-file deployment; a copy would not start on its own. No relocation.");
      return result;
    }

    // Checked after the running file is known, so a start from the permanent location never copies
    // a file onto itself.
    if (RunsFromPermanentLocation)
    {
      result.Failure = RelocationFailure.AlreadyThere;
      Logging.Internals.Log?.Info("ProgramLocation: already running from the permanent location '{0}'.", result.TargetPath);
      return result;
    }

    try
    {
      Directory.CreateDirectory(PermanentFolder);
    }
    catch (Exception e)
    {
      result.Failure = RelocationFailure.TargetNotWritable;
      result.Detail = e.Message;
      Logging.Internals.Log?.Error("ProgramLocation: the permanent folder '" + PermanentFolder + "' could not be created", e);
      return result;
    }

    // Recorded before the copy overwrites anything, so a failed start only deletes a file this
    // call created and never a permanent copy that was already there.
    bool targetExistedBefore = File.Exists(result.TargetPath);
    try
    {
      // Overwrite is on: an older permanent copy is replaced by the running file. A locked target,
      // for example one that is running, ends in CopyFailed.
      File.Copy(result.SourcePath, result.TargetPath, true);
    }
    catch (Exception e)
    {
      result.Failure = RelocationFailure.CopyFailed;
      result.Detail = e.Message;
      Logging.Internals.Log?.Error("ProgramLocation: copying to '" + result.TargetPath + "' failed", e);
      return result;
    }

    // Runs after the copy and before the start, so the started copy finds the taken-over
    // configuration. Its result never fails the relocation.
    result.ConfigurationMigrated = MigrateSideBySideConfiguration();

    // On failure StartRelocatedCopy has already logged and, if the target is new, removed the
    // copy.
    if (!StartRelocatedCopy(result.TargetPath, result.SourcePath, args, targetExistedBefore, out string error))
    {
      result.Failure = RelocationFailure.StartFailed;
      result.Detail = error;
      return result;
    }
    Logging.Internals.Log?.Info("ProgramLocation: relocated from '{0}' to '{1}'.", result.SourcePath, result.TargetPath);
    return result;
  }

  /// <summary>
  /// Takes the configuration along when it sits next to the program: copies it to
  /// <see cref="AppConfig.ConfigFullPathFilenameForWriting"/>, but never over an existing
  /// target configuration.
  /// </summary>
  public static bool MigrateSideBySideConfiguration()
  {
    try
    {
      string legacy = Path.Combine(AppConfig.StartupPath, Globals.ConfigFilename);
      string target = AppConfig.ConfigFullPathFilenameForWriting;

      if (!File.Exists(legacy))
      {
        return false;
      }
      if (File.Exists(target))
      {
        return false;
      }

      // A target without a directory part is copied as it stands, with no folder created.
      string targetDirectory = Path.GetDirectoryName(target);
      if (!string.IsNullOrEmpty(targetDirectory))
      {
        Directory.CreateDirectory(targetDirectory);
      }

      // Overwrite is off as a second guard: a target that appeared after the existence check makes
      // the copy throw, which ends in false.
      File.Copy(legacy, target, false);
      Logging.Internals.Log?.Info("ProgramLocation: took the configuration next to the program file over to '{0}'.", target);
      return true;
    }
    catch (Exception e)
    {
      Logging.Internals.Log?.Error("ProgramLocation.MigrateSideBySideConfiguration", e);
      return false;
    }
  }

  // ------------------------------------------------------------------
  //  Hand-over to the installed copy
  // ------------------------------------------------------------------

  /// <summary>
  /// What this start should do with the installed copy, judged by the file versions of the
  /// installed and the running copy. A copy without a readable version changes nothing.
  /// </summary>
  public static HandOffDecision DecideHandOff()
  {
    try
    {
      if (RunsFromPermanentLocation)
      {
        return HandOffDecision.None;
      }

      string installed = InstalledExecutable;
      if (installed == null)
      {
        return HandOffDecision.None;
      }

      // Without a readable version of the running file no comparison is possible, so nothing is
      // handed over.
      Version running = VersionOf(RunningExecutable);
      if (running == null)
      {
        return HandOffDecision.None;
      }

      Version installedVersion = VersionOf(installed);
      if (installedVersion == null)
      {
        Logging.Internals.Log?.Warning("ProgramLocation: '{0}' has no readable version; this start is not handed over to it.", installed);
        return HandOffDecision.None;
      }

      return installedVersion >= running ? HandOffDecision.StartInstalledCopy : HandOffDecision.OfferUpdateOfInstalledCopy;
    }
    catch (Exception e)
    {
      Logging.Internals.Log?.Debug("ProgramLocation.DecideHandOff: {0}", e.Message);
      return HandOffDecision.None;
    }
  }

  /// <summary>
  /// Starts the installed copy if it is the same or newer. Returns true if the caller has
  /// to shut itself down, false if this start stays with the running copy (no installed
  /// copy, no newer one there, a relocation start, or the hand-over did not take).
  /// </summary>
  public static bool TryHandOff(IEnumerable<string> args = null)
  {
    // A start that carries the relocation switch stays where it is.
    if (CarriesRelocateSwitch(args))
    {
      return false;
    }

    // The decision already requires an installed copy; InstalledExecutable is read again because
    // the file may have gone in between.
    if (DecideHandOff() != HandOffDecision.StartInstalledCopy)
    {
      return false;
    }

    string installed = InstalledExecutable;
    if (installed == null)
    {
      return false;
    }

    string line = ArgumentLine(args);
    try
    {
      // The working directory is the permanent folder, not the source folder.
      ProcessStartInfo info = new ProcessStartInfo(installed, line)
      {
        UseShellExecute = true,
        WorkingDirectory = PermanentFolder
      };

      // Process.Start returns null when the shell hands the start to an existing process without a
      // new one; that counts as not handed over.
      Process handedTo = Process.Start(info);
      if (handedTo == null)
      {
        Logging.Internals.Log?.Warning("ProgramLocation: '{0}' could not be started; carrying on from '{1}'.", installed, RunningExecutable);
        return false;
      }
      Logging.Internals.Log?.Info("ProgramLocation: handed this start over to '{0}'.", installed);
      return true;
    }
    catch (Exception e)
    {
      Logging.Internals.Log?.Error("ProgramLocation: handing over to '" + installed + "' failed", e);
      return false;
    }
  }

  /// <summary>The four-part file version of an executable; null if there is none or it cannot be read.</summary>
  public static Version VersionOf(string executablePath)
  {
    if (string.IsNullOrWhiteSpace(executablePath))
    {
      return null;
    }

    try
    {
      if (!File.Exists(executablePath))
      {
        return null;
      }
      return Version.TryParse(FileVersionInfo.GetVersionInfo(executablePath).FileVersion, out Version version) ? version : null;
    }
    catch (Exception e)
    {
      Logging.Internals.Log?.Debug("ProgramLocation: the version of '{0}' could not be read: {1}", executablePath, e.Message);
      return null;
    }
  }

  /// <summary>
  /// The argument line for a relocated copy: every original argument plus the hint about
  /// where the copy was started from. Empty arguments, <c>/RELOCATE</c> and earlier
  /// <c>/RELOCATED:</c> hints are dropped.
  /// </summary>
  public static string RelocatedArgumentLine(IEnumerable<string> args, string previousPath) =>
      string.Join(" ", (args ?? Array.Empty<string>())
          .Where(argument => !string.IsNullOrWhiteSpace(argument))
          .Where(argument => !string.Equals(argument.Trim(), "/RELOCATE", StringComparison.OrdinalIgnoreCase))
          .Where(argument => !argument.TrimStart().StartsWith("/RELOCATED:", StringComparison.OrdinalIgnoreCase))
          .Select(Quote)
          .Append("\"/RELOCATED:" + previousPath + "\""));

  /// <summary>True, if this start carries the <c>/RELOCATE</c> switch.</summary>
  public static bool CarriesRelocateSwitch(IEnumerable<string> args) =>
      (args ?? Array.Empty<string>())
          .Any(argument => !string.IsNullOrWhiteSpace(argument)
                           && string.Equals(argument.Trim().Trim('"'), "/RELOCATE", StringComparison.OrdinalIgnoreCase));

  private static bool StartRelocatedCopy(string target, string previousPath, IEnumerable<string> args, bool targetExistedBefore, out string error)
  {
    error = null;
    try
    {
      ProcessStartInfo info = new ProcessStartInfo(target, RelocatedArgumentLine(args, previousPath))
      {
        UseShellExecute = true,
        WorkingDirectory = PermanentFolder
      };
      // A null result counts as a failed start and leads to the removal below.
      if (Process.Start(info) != null)
      {
        return true;
      }
      error = "Process.Start returned no process.";
    }
    catch (Exception e)
    {
      error = e.Message;
    }

    // Only a copy this relocation created is removed; an overwritten earlier copy stays, since
    // deleting it would leave no permanent copy at all.
    if (!targetExistedBefore)
    {
      try
      {
        File.Delete(target);
      }
      catch (Exception e)
      {
        Logging.Internals.Log?.Debug("ProgramLocation: the unusable copy could not be removed: {0}", e.Message);
      }
    }
    Logging.Internals.Log?.Error("ProgramLocation: the relocated copy '{0}' could not be started: {1}", target, error);
    return false;
  }

  /// <summary>Argument block for <see cref="ProcessStartInfo.Arguments"/> - every argument quoted once.</summary>
  private static string ArgumentLine(IEnumerable<string> args) =>
      string.Join(" ", (args ?? Array.Empty<string>())
          .Where(argument => !string.IsNullOrWhiteSpace(argument))
          .Select(Quote));

  /// <summary>
  /// Quotes an argument for <see cref="ProcessStartInfo.Arguments"/>; arguments that
  /// already are a complete quoted string (a Shell verb's <c>"%1"</c>, <c>"/X:%1"</c>)
  /// are passed on unchanged, so neither the file path of a verb nor its switch is lost
  /// in the relocated copy.
  /// </summary>
  private static string Quote(string argument)
  {
    string trimmed = argument.Trim();
    // Length above one keeps a lone quote character from being treated as a complete quoted
    // string; it is then passed on as it is, since it holds no space.
    if (trimmed.Length > 1 && trimmed.StartsWith("\"", StringComparison.Ordinal) && trimmed.EndsWith("\"", StringComparison.Ordinal))
    {
      return trimmed;
    }
    // Only spaces trigger quoting; an argument without a space goes through bare, and embedded
    // quotes are not escaped.
    return trimmed.IndexOf(' ') < 0 ? trimmed : "\"" + trimmed + "\"";
  }

  internal static bool IsSamePath(string left, string right)
  {
    if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
    {
      return false;
    }
    try
    {
      // Trailing separators are stripped so that a folder written with and without a final
      // backslash compares equal; the comparison ignores case as Windows paths do.
      string l = Path.GetFullPath(left).TrimEnd('\\', '/');
      string r = Path.GetFullPath(right).TrimEnd('\\', '/');
      return string.Equals(l, r, StringComparison.OrdinalIgnoreCase);
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary><paramref name="path"/> is expected fully qualified; the folder is normalized here.</summary>
  private static bool IsInside(string path, string folder)
  {
    if (string.IsNullOrWhiteSpace(folder))
    {
      return false;
    }
    try
    {
      // Trailing separators are stripped first so that "C:\Temp\" and "C:\Temp" both yield the
      // prefix "C:\Temp\" and not "C:\Temp\\".
      string normalized = Path.GetFullPath(folder).TrimEnd('\\', '/');
      // The separator is appended so that a sibling with a longer name is not taken as inside:
      // with folder C:\Temp, C:\Temp2\x.exe does not match, C:\Temp\x.exe does. The folder itself
      // (no trailing part) is never inside itself.
      return path.StartsWith(normalized + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary>Volume type of a path; UNC paths count as network shares.</summary>
  private static DriveType DriveTypeOfPath(string path)
  {
    try
    {
      string root = Path.GetPathRoot(path);
      // A relative path without a root gives no volume, so the folder checks alone decide.
      if (string.IsNullOrEmpty(root))
      {
        return DriveType.Unknown;
      }
      // A UNC root such as \\server\share is reported as Network directly, since DriveInfo is
      // built here only for drive-letter roots.
      return root.StartsWith(@"\\", StringComparison.Ordinal) ? DriveType.Network : new DriveInfo(root).DriveType;
    }
    catch (Exception)
    {
      return DriveType.Unknown;
    }
  }

  private static string KnownDownloadsFolder()
  {
    if (!OperatingSystem.IsWindows()) return null;
    IntPtr pathPtr = IntPtr.Zero;
    try
    {
      Guid downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
      // A nonzero HRESULT means no path; the Downloads folder then falls back to
      // %UserProfile%\Downloads alone.
      if (SHGetKnownFolderPath(ref downloads, 0, IntPtr.Zero, out pathPtr) != 0)
      {
        return null;
      }
      return Marshal.PtrToStringUni(pathPtr);
    }
    catch (Exception e)
    {
      Logging.Internals.Log?.Debug("ProgramLocation: the Downloads folder could not be determined: {0}", e.Message);
      return null;
    }
    finally
    {
      // The shell allocates the returned string with the COM task allocator, so it is freed here
      // on every path, including after a failed call that set it.
      if (pathPtr != IntPtr.Zero)
      {
        Marshal.FreeCoTaskMem(pathPtr);
      }
    }
  }
}
