using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Sync;
using System;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine;

/// <summary>
/// Translates values recorded by older versions of the program into their current meaning.
///
/// The translation is confined here so that the storage remains a plain deserializer and can load the whole
/// file. A value is translated once, after deserialization, before it is compared with known values.
/// </summary>
public static class OlderVersionCompatibility
{
    /// <summary>
    /// Older versions know no warning outcome, so one is reported as "with errors".
    /// </summary>
    public static SyncPair.LastRunOutcomeEnum ForOlderVersions(SyncPair.LastRunOutcomeEnum outcome)
    {
        // A warning outcome is reported as one with errors.
        return outcome == SyncPair.LastRunOutcomeEnum.CompletedWithWarnings
                ? SyncPair.LastRunOutcomeEnum.CompletedWithErrors
                : outcome;
    }

    /// <summary>
    /// Older versions have no SourceUnavailable; they get the general SideUnavailable instead.
    /// </summary>
    public static RunIssueReason ForOlderVersions(RunIssueReason reason)
    {
        // An unavailable source is reported as an unavailable side of the pair.
        return reason == RunIssueReason.SourceUnavailable
                ? RunIssueReason.SideUnavailable
                : reason;
    }

    /// <summary>
    /// Reads an enumeration value by its name.
    ///
    /// Empty text, numeric text and names the enumeration does not define are rejected.
    /// </summary>
    public static bool TryReadDetail<TEnum>(string text, out TEnum value)
        where TEnum : struct, Enum
    {
        value = default;

        if (string.IsNullOrWhiteSpace(text))
            return false;

        // Whitespace at the edges is tolerated.
        string trimmed = text.Trim();
        // Digits are not accepted: Enum.TryParse("32", out value) would succeed with value 32.
        if (char.IsDigit(trimmed[0]) || trimmed[0] == '-')
            return false;

        // IsDefined rejects combined flag names such as "A, B" unless that combination is itself
        // defined.
        return Enum.TryParse(trimmed, ignoreCase: false, out value)
               && Enum.IsDefined<TEnum>(value);
    }
}
