using MelsaRa.AutoBackup.LibEngine.Configuration;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

[Serializable]
public class SyncPairCollection : List<SyncPair>
{
    [XmlIgnore]
    public long EnabledCount => FindAll(p => p.Enabled).Count;
    public void Update(SyncPair item)
    {
        if (item == null) return;
        // Only the first pair with that ID is removed. The replacement goes to the end of the
        // list, not into the old position.
        var existing = Find(p => p.ID == item.ID);
        if (existing != null) Remove(existing);
        Add(item);
    }
    public bool ContainsSyncPair(SyncPair syncPair)
    {
        // Uses the == operator, so this matches by ID rather than by reference.
        return Exists(p => p == syncPair);
    }
    public SyncPair? FindByName(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        // Returns the first of possibly several pairs that share a name; FindAllByName returns
        // them all.
        return Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public List<SyncPair> FindAllByName(string name)
    {
        if (string.IsNullOrEmpty(name)) return new List<SyncPair>();
        return FindAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public SyncPair? FindById(Guid id)
    {
        // The empty Guid never matches any pair.
        if (id == Guid.Empty) return null;
        return Find(p => p.ID == id);
    }

    public SyncPair? FindBySource(string source)
    {
        if (string.IsNullOrEmpty(source)) return null;
        string normalized = source.TrimEnd('\\', '/');
        // Only backup-mode pairs are searched, and only their left path. Trailing separators and
        // case are ignored.
        return Find(p =>
            p.IsBackupMode &&
            string.Equals((p.Left ?? "").TrimEnd('\\', '/'), normalized, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Removes a single pair from the configured pairs. Returns true
    /// if a pair was given, false otherwise.
    /// </summary>
    public static bool RemovePair(SyncPair syncPair)
    {
        if (syncPair == null) return false;
        // The mutation goes through AppConfig so it takes the settings lock.
        AppConfig.MutatePairs(pairs => pairs.Remove(syncPair));
        // Deliberate per-pair removal is known history: do not let the
        // emptiness guard silently undo it on the next save, and do not
        // let a removed backup count as already-provisioned.
        AppConfig.NotePairRemoved(syncPair.ID);
        // The LAST removal empties the list: approve the empty state so the
        // save-time emptiness guard does not heal the last pair right back.
        if (AppConfig.Settings.Pairs.Count == 0)
            AppConfig.ApproveEmptyPairList();
        return true;
    }
}
