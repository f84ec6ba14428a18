using System;
using System.Globalization;
using Microsoft.Win32;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.Shared.Lib.Base;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Security;
using Config = MelsaRa.Shared.Lib.Base.Config;

namespace MelsaRa.AutoBackup.LibEngine.Windows;

/// <summary>
/// Verwaltet den Windows-Autostart des Programms.
///
/// Es wird ausschliesslich ein einziger Eintrag unter
/// SOFTWARE\Microsoft\Windows\CurrentVersion\Run geschrieben, wahlweise
/// im Profil des angemeldeten Benutzers oder fuer alle Benutzer (HKLM, braucht Administratorrechte).
///
/// Der Aufruf ist fuer Benutzer ohne Administratorrechte unkritisch: Dann wird lediglich der
/// eigene HKCU-Eintrag kontrolliert.
/// </summary>
public static class AutostartManager
{
    private const string RunKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "ALRITRA AutoBackup";

    /// <summary>
    /// Die Autostart-Befehlszeile. Soll das Programm im Tray bleiben, wird es mit
    /// "/BACKGROUND" gestartet.
    /// </summary>
    public static string AutostartCommand
    {
        get
        {
            // A missing path yields the quoted empty string, so the entry is still written but
            // points nowhere.
            var exe = Config.Product.ExecutablePath ?? string.Empty;
            // Changing StayResidentInTray makes existing entries stale; HasCorrectAutostartEntry
            // then reports them as incorrect and they are rewritten.
            return AppConfig.Settings.StayResidentInTray
                ? string.Format(CultureInfo.InvariantCulture, "\"{0}\" {1}", exe, "/BACKGROUND")
                : string.Format(CultureInfo.InvariantCulture, "\"{0}\"", exe);
        }
    }

    /// <summary>
    /// Ob der aktuelle Prozess HKLM-Eintraege schreiben kann (Administrator).
    /// </summary>
    public static bool CanWriteAllUsers => UserRole.IsAdministrator;

    /// <summary>
    /// Tatsaechlich vorhandener Autostart-Eintrag (Registry auslesen).
    /// </summary>
    public static AutostartMode GetCurrentAutostartMode()
    {
        if (!OperatingSystem.IsWindows()) return AutostartMode.Disabled;
        try
        {
            if (HasAutostartEntry(Registry.LocalMachine))
            {
                return AutostartMode.AllUsers;
            }

            if (HasAutostartEntry(Registry.CurrentUser))
            {
                return AutostartMode.CurrentUser;
            }
        }
        catch (Exception ex)
        {
            Internals.Log?.Debug($"AutostartManager: Autostart-Zustand nicht lesbar: {ex.Message}");
        }

        return AutostartMode.Disabled;
    }

    /// <summary>
    /// Schreibt den Autostart-Eintrag fuer den gewaehlten Modus und raeumt den jeweils anderen
    /// Bereich auf.
    /// </summary>
    public static bool ApplyAutostartMode(AutostartMode mode)
    {
        if (!OperatingSystem.IsWindows()) return false;
        // Any registry failure not caught inside the helpers ends up here and is reported as false
        // rather than thrown.
        try
        {
            // immer beide Bereiche bereinigen, dann genau einen im gewuenschten Modus anlegen
            RemoveAutostartEntry(Registry.CurrentUser);
            // Both roots are cleared first so that at most one entry exists afterwards; without
            // admin rights the HKLM removal silently does nothing and that entry stays.
            RemoveAutostartEntry(Registry.LocalMachine);

            // Disabled and any unknown mode need no write, so they count as success once the
            // removal above is done.
            var ok = mode switch
            {
                AutostartMode.CurrentUser => SetAutostartEntry(Registry.CurrentUser),
                AutostartMode.AllUsers => SetAutostartEntry(Registry.LocalMachine),
                _ => true // Modus "Deaktiviert" - der Aufruf ist damit erledigt
            };

            Internals.Log?.Info("AutostartManager: Modus '{0}' angewandt (Ergebnis: {1}).", mode, ok);
            return ok;
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("AutostartManager.ApplyAutostartMode('" + mode + "')", ex);
            return false;
        }
    }

    /// <summary>
    /// Programmstart-Aufruf: Haelt die eingestellte Autostart-Wahl aufrecht.
    ///
    /// Ist noch keine Einstellung vorhanden, uebernimmt der Aufruf einen vorhandenen
    /// HKLM-/HKCU-Eintrag (oder bei geplanten Auftraegen den Modus "aktueller Benutzer") als
    /// Einstellung - ohne jede Rueckfrage. Danach gilt die Einstellung: Fehlt der Eintrag oder
    /// ist er veraltet, schreibt der Aufruf ihn nach Moeglichkeit neu.
    ///
    /// Ausnahmen:
    /// - Bei "Deaktiviert" wird ein vorhandener Eintrag entfernt.
    /// - Ein HKLM-Eintrag wird im Modus "aktueller Benutzer" von Benutzern ohne
    ///   Administratorrechte nicht angetastet.
    /// - Der eingestellte Modus "alle Benutzer" wird nur von einem Administrator
    ///   wiederhergestellt.
    /// </summary>
    /// <returns>
    /// <c>false</c> bei einem Fehlschlag (etwa HKLM-Eintrag ohne Administratorrechte).
    /// </returns>
    public static bool EnsureConfiguredMode(bool hasScheduledWork)
    {
        try
        {
            // Adoption only runs while no setting exists; after AdoptExistingEntry sets the flag
            // the configured mode is checked right away in the same call.
            if (!AppConfig.Settings.AutostartConfigured)
            {
                // noch keine Einstellung - vorhandene Einrichtung uebernehmen
                AdoptExistingEntry(hasScheduledWork);

                // nichts zu uebernehmen - dann bleibt alles, wie es ist
                if (!AppConfig.Settings.AutostartConfigured)
                {
                    return true;
                }
            }

            var configured = AppConfig.Settings.AutostartMode;
            // Read after adoption so the comparison sees the registry as it is now; HKLM wins when
            // both roots hold an entry.
            var actual = GetCurrentAutostartMode();

            switch (configured)
            {
                case AutostartMode.Disabled:
                    // bewusst keine Aufnahme - ein noch vorhandener Eintrag wird bereinigt
                    if (actual == AutostartMode.Disabled)
                    {
                        return true;
                    }

                    Internals.Log?.Info("AutostartManager: Autostart ist abgeschaltet, entferne vorhandenen Eintrag ({0}).", actual);
                    return ApplyAutostartMode(AutostartMode.Disabled);

                case AutostartMode.CurrentUser:
                    // HKLM-Eintrag vorhanden, Wechsel auf HKCU ohne Administratorrechte nicht moeglich
                    if (actual == AutostartMode.AllUsers && !CanWriteAllUsers)
                    {
                        Internals.Log?.Debug("AutostartManager: HKLM-Eintrag vorhanden, Wechsel auf HKCU braucht Administratorrechte - bleibt vorerst so.");
                        return true;
                    }

                    // Both checks are needed: a correct HKCU value alongside an HKLM entry still
                    // gets rewritten so that HKLM is cleared.
                    if (HasCorrectAutostartEntry(Registry.CurrentUser) && actual == AutostartMode.CurrentUser)
                    {
                        return true;
                    }

                    Internals.Log?.Info("AutostartManager: HKCU-Eintrag fehlt oder ist veraltet - wird neu geschrieben.");
                    return ApplyAutostartMode(AutostartMode.CurrentUser);

                case AutostartMode.AllUsers:
                    if (HasCorrectAutostartEntry(Registry.LocalMachine))
                    {
                        return true;
                    }

                    // Only this branch reports a non-admin situation as failure, because the
                    // configured mode cannot be reached at all.
                    if (!CanWriteAllUsers)
                    {
                        Internals.Log?.Debug("AutostartManager: HKLM-Eintrag nicht in Ordnung, ohne Administratorrechte nicht zu richten.");
                        return false;
                    }

                    Internals.Log?.Info("AutostartManager: HKLM-Eintrag fehlt oder ist veraltet - wird neu geschrieben.");
                    return ApplyAutostartMode(AutostartMode.AllUsers);

                default:
                    return true;
            }
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("AutostartManager.EnsureConfiguredMode", ex);
            return false;
        }
    }

    /// <summary>
    /// Erstaufnahme in den Einstellungen: uebernimmt die vorhandene Autostart-Einrichtung
    /// (HKLM/HKCU-Eintrag, geplante Auftraege) als Grundlage fuer den Modus.
    /// </summary>
    private static void AdoptExistingEntry(bool hasScheduledWork)
    {
        // A registry read error yields Disabled here, which with scheduled work adopts
        // CurrentUser.
        var detected = GetCurrentAutostartMode();

        // Ohne Eintrag und ohne geplante Auftraege gibt es nichts zu uebernehmen.
        if (detected == AutostartMode.Disabled && !hasScheduledWork)
        {
            return;
        }

        // vorhandener Eintrag gewinnt, sonst CurrentUser
        AppConfig.Settings.AutostartMode = detected != AutostartMode.Disabled
            ? detected
            : AutostartMode.CurrentUser;

        AppConfig.Settings.AutostartConfigured = true;

        // Saved before returning so the adoption happens only once, even if the caller fails
        // afterwards.
        AppConfig.Save(forceSave: true);

        Internals.Log?.Info("AutostartManager: bestehende Einrichtung als Einstellung übernommen (Modus '{0}').", AppConfig.Settings.AutostartMode);
    }

    /// <summary>
    /// Uebernimmt eine bewusste Aenderung aus den Einstellungen - Einstellung speichern,
    /// Registry schreiben.
    /// </summary>
    public static bool SetConfiguredMode(AutostartMode mode)
    {
        // The setting is stored even when the registry write below fails, so the next
        // EnsureConfiguredMode call retries it.
        AppConfig.Settings.AutostartMode = mode;
        AppConfig.Settings.AutostartConfigured = true;
        AppConfig.Save(forceSave: true);

        return ApplyAutostartMode(mode);
    }

    private static bool SetAutostartEntry(RegistryKey rootKey)
    {
        try
        {
            // The Run key is opened, never created; if it is missing the write fails with false.
            using var runKey = rootKey.OpenSubKey(RunKeyPath, writable: true);
            if (runKey is null)
            {
                Internals.Log?.Debug("AutostartManager: Run-Schlüssel unter " + rootKey.Name + " nicht zum Schreiben zu öffnen.");
                return false;
            }

            // Overwrites any existing value, so this also refreshes a stale command line.
            runKey.SetValue(ValueName, AutostartCommand, RegistryValueKind.String);
            return true;
        }
        catch (UnauthorizedAccessException ex)
        {
            Internals.Log?.Debug("AutostartManager: keine Rechte für " + rootKey.Name + ": " + ex.Message);
            return false;
        }
        catch (System.Security.SecurityException ex)
        {
            Internals.Log?.Debug("AutostartManager: Sicherheitsfehler bei " + rootKey.Name + ": " + ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            Internals.Log?.Debug("AutostartManager: Schreibfehler bei " + rootKey.Name + ": " + ex.Message);
            return false;
        }
    }

    private static void RemoveAutostartEntry(RegistryKey rootKey)
    {
        try
        {
            using var runKey = rootKey.OpenSubKey(RunKeyPath, writable: true);

            // nicht anlegen, nur loeschen was wirklich da ist
            if (runKey?.GetValue(ValueName) is null)
            {
                return;
            }

            runKey.DeleteValue(ValueName, throwOnMissingValue: false);
        }
        catch (UnauthorizedAccessException)
        {
            // HKLM ohne Adminrechte - dort steht dann eben der bestehende Eintrag
        }
        catch (System.Security.SecurityException)
        {
        }
        catch (Exception ex)
        {
            Internals.Log?.Debug("AutostartManager: Löschfehler bei " + rootKey.Name + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Any read error counts as no entry, so an unreadable root looks like Disabled.
    /// </summary>
    private static bool HasAutostartEntry(RegistryKey rootKey)
    {
        try
        {
            using var runKey = rootKey.OpenSubKey(RunKeyPath, writable: false);
            return runKey?.GetValue(ValueName) is not null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Vorhandener Eintrag zeigt auf den Startbefehl, der zum eingestellten Modus passt -
    /// "/BACKGROUND" ist Teil der Einstellung "im Tray starten", nicht bloß Dekoration.
    /// </summary>
    private static bool HasCorrectAutostartEntry(RegistryKey rootKey)
    {
        try
        {
            using var runKey = rootKey.OpenSubKey(RunKeyPath, writable: false);
            var current = runKey?.GetValue(ValueName) as string;
            if (current is null)
            {
                return false;
            }

            // Only the stored value is trimmed, and the comparison ignores case to match Windows
            // paths. Example: a stored value with surrounding spaces around "\"C:\\App\\x.exe\"
            // /BACKGROUND" still matches when StayResidentInTray is on.
            return string.Equals(current.Trim(), AutostartCommand, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }
}
