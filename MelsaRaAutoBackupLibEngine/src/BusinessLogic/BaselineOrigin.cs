using System.Globalization;
using System.Xml.Serialization;

using MelsaRa.Shared.Lib.Base.Logging;

using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

/// <summary>
/// Pins a baseline database to the job it was recorded for.
/// </summary>
/// <remarks>
/// The database keeps its bookkeeping keyed by path only, so nothing tells it apart from
/// another job's. A marker file beside it records the folders it was recorded for; a database
/// whose marker names other folders is recognized as foreign.
/// </remarks>
[Serializable]
[XmlRoot("BaselineOrigin")]
public sealed class BaselineOrigin
{
    /// <summary>
    /// The source folder the baseline was recorded for, kept as the job spells it. It is
    /// compared without regard to case or a trailing separator.
    /// </summary>
    public string Left { get; set; } = "";

    /// <summary>The destination folder the baseline tree was recorded for.</summary>
    public string Right { get; set; } = "";

    /// <summary>The marker file belonging to <paramref name="baselineDbPath"/>.</summary>
    public static string PathFor(string? baselineDbPath)
    {
        if (string.IsNullOrEmpty(baselineDbPath))
        {
            return "";
        }

        return Path.ChangeExtension(baselineDbPath, ".origin.xml");
    }

    /// <summary>
    /// True when <paramref name="baselineDbPath"/> demonstrably belongs to a job over other
    /// folders. False is returned when the database has no marker yet or still names the same
    /// mapping; the marker is then written for the current mapping.
    /// </summary>
    public static bool IsForeign(string? baselineDbPath, string? left, string? right)
    {
        if (string.IsNullOrEmpty(baselineDbPath))
        {
            return false;
        }

        string path = PathFor(baselineDbPath);
        // A null folder is stored as "", so a job with a missing side still gets a marker that can
        // be compared.
        BaselineOrigin current = new()
        {
            Left = left ?? "",
            Right = right ?? ""
        };
        BaselineOrigin? recorded = Load(path);
        // A database with no marker, or with a marker that cannot be read, is adopted rather than
        // discarded. Writing the marker again also brings it to the current spelling of the
        // folders.
        if (recorded == null || recorded.Matches(current))
        {
            Save(path, current);
            return false;
        }

        // The marker is left untouched here. The caller decides whether to discard the database.
        Logging.Internals.Log?.Warning(string.Format(
            CultureInfo.InvariantCulture,
            "The baseline '{0}' was recorded for '{1}' -> '{2}' but this run maps '{3}' -> '{4}'. Discarding it: reusing it would count every file of the previous folders as deleted.",
            baselineDbPath, recorded.Left, recorded.Right, current.Left, current.Right));
        return true;
    }

    /// <summary>Records which folders adopted an unmarked baseline now belongs to.</summary>
    public static void Adopt(string baselineDbPath, string? left, string? right)
    {
        if (string.IsNullOrEmpty(baselineDbPath))
        {
            return;
        }

        Save(PathFor(baselineDbPath), new BaselineOrigin
        {
            Left = left ?? "",
            Right = right ?? ""
        });
    }

    private bool Matches(BaselineOrigin other)
    {
        return SamePath(Left, other.Left) && SamePath(Right, other.Right);
    }

    private static bool SamePath(string? a, string? b)
    {
        // Case and a trailing separator do not make two folders different.
        return string.Equals((a ?? "").TrimEnd('\\', '/'), (b ?? "").TrimEnd('\\', '/'),
            StringComparison.OrdinalIgnoreCase);
    }

    private static BaselineOrigin? Load(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return null;
        }

        try
        {
            using FileStream stream = File.OpenRead(path);
            XmlSerializer serializer = new(typeof(BaselineOrigin));
            return serializer.Deserialize(stream) as BaselineOrigin;
        }
        catch (Exception ex)
        {
            // A corrupt marker counts as missing, so IsForeign adopts the database and overwrites
            // the marker.
            Logging.Internals.Log?.Warning("The baseline origin '{0}' could not be read ({1}) - treating it as unknown.", path, ex.Message);
            return null;
        }
    }

    private static void Save(string path, BaselineOrigin origin)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        try
        {
            string folder = Path.GetDirectoryName(path) ?? "";
            if (!string.IsNullOrEmpty(folder))
            {
                // The database's folder may not exist yet when the first run writes its marker.
                Directory.CreateDirectory(folder);
            }

            using FileStream stream = File.Create(path);
            XmlSerializer serializer = new(typeof(BaselineOrigin));
            serializer.Serialize(stream, origin);
        }
        catch (Exception ex)
        {
            // A failed write is only logged. The next run then finds no marker and adopts the
            // database again.
            Logging.Internals.Log?.Warning("The baseline origin '{0}' could not be written: {1}", path, ex.Message);
        }
    }

    /// <summary>
    /// Drops the journal of a baseline that is being thrown away. Its recorded operations belong
    /// to the state this discard replaces.
    /// </summary>
    public static void DiscardPendingWork(string? baselineDbPath)
    {
        if (string.IsNullOrEmpty(baselineDbPath))
        {
            return;
        }

        string path = PendingWorkStore.PathFor(baselineDbPath);
        try
        {
            // A missing journal is nothing to do. A failed delete is only logged.
            if (path.Length > 0 && File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            Logging.Internals.Log?.Warning("Discarding '{0}' failed: {1}", path, ex.Message);
        }
    }
}
