using System;
using System.ComponentModel;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Whether automatic runs are held back because the computer runs on battery or in battery
/// saver mode (unless running on battery is allowed in the settings). Observable for the tray,
/// the pair list and the run pages.
/// </summary>
public sealed class PowerPause : INotifyPropertyChanged
{
    public static PowerPause Instance { get; } = new PowerPause();

    private PowerPause()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>True while runs are held back by the power state.</summary>
    public bool IsPaused => Reason != PowerPauseReason.None;

    /// <summary>Why runs are held back; None when they are not.</summary>
    public PowerPauseReason Reason { get; private set; } = PowerPauseReason.None;

    /// <summary>Reads the power state now and publishes it. Returns whether runs are held back.</summary>
    public static bool Refresh()
    {
        var reason = CurrentReason();
        var p = Instance;
        if (p.Reason != reason)
        {
            p.Reason = reason;
            p.PropertyChanged?.Invoke(p, new PropertyChangedEventArgs(nameof(Reason)));
            p.PropertyChanged?.Invoke(p, new PropertyChangedEventArgs(nameof(IsPaused)));
        }
        return reason != PowerPauseReason.None;
    }

    /// <summary>Reads the power state now without publishing it.</summary>
    public static bool IsPausedNow() => CurrentReason() != PowerPauseReason.None;

    private static PowerPauseReason CurrentReason()
    {
        if (AppConfig.Settings?.RunOnBattery ?? false) return PowerPauseReason.None;
        if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 10240)) return PowerPauseReason.None;
        try
        {
            if (global::Windows.System.Power.PowerManager.EnergySaverStatus == global::Windows.System.Power.EnergySaverStatus.On)
                return PowerPauseReason.BatterySaver;
            if (global::Windows.System.Power.PowerManager.BatteryStatus == global::Windows.System.Power.BatteryStatus.Discharging)
                return PowerPauseReason.OnBattery;
        }
        catch (Exception ex)
        {
            // An unreadable power state never holds runs back.
            Internals.Log?.Warning("The power state could not be read: {0}", ex.Message);
        }
        return PowerPauseReason.None;
    }
}
