using System;

namespace MelsaRa.AutoBackup.LibEngine.Windows;

/// <summary>
/// Bestand an eingepackten Tools (Datenmodell).
/// <c>Files</c> und <c>Bytes</c> sind -1, solange der Bestand nicht bekannt ist.
/// </summary>
public sealed class BundleInventory(int files, long bytes, int empty, int damaged)
{
    /// <summary>
    /// -1 means unknown; 0 is a known empty inventory.
    /// </summary>
    public int Files { get; } = files;
    public long Bytes { get; } = bytes;

    /// <summary>Anzahl leerer Dateien.</summary>
    public int Empty { get; } = empty;

    /// <summary>Anzahl defekter Dateien.</summary>
    public int Damaged { get; } = damaged;

    /// <summary>Ob der Bestand bekannt ist.</summary>
    public bool IsKnown => Files >= 0;

    /// <summary>Unbekannter Bestand.</summary>
    public static BundleInventory Unknown { get; } = new(-1, -1, 0, 0);
}

/// <summary>
/// Zustand des ausgepackten Tool-Verzeichnisses (Datenmodell).
/// </summary>
public sealed class BundleExtractionState
{
    /// <summary>
    /// Zielordner; leer, solange keiner gesetzt ist.
    /// </summary>
    public string Folder { get; set; } = string.Empty;

    /// <summary>
    /// Anzahl der Dateien; -1, solange unbekannt.
    /// </summary>
    public int Files { get; set; } = -1;

    /// <summary>
    /// Bytes der Dateien (Summe); -1, solange unbekannt.
    /// </summary>
    public long Bytes { get; set; } = -1;

    /// <summary>
    /// Noch offene Dateien; leer, wenn nichts aussteht.
    /// </summary>
    public string Pending { get; set; } = string.Empty;

    /// <summary>
    /// Zeitpunkt der letzten Reparatur.
    /// </summary>
    public DateTime? Repaired { get; set; }
}
