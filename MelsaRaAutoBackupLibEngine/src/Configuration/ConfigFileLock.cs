using MelsaRa.Shared.Lib.Base.Logging;
using System;
using System.Threading;

namespace MelsaRa.AutoBackup.LibEngine.Configuration;

/// <summary>
/// A cross-process lock around the configuration file, so that the processes sharing the file save it one at a time
/// instead of in whatever order they happen to reach it.
///
/// Without this lock, the last process to save decides what the file says, without knowing what another one
/// may just have written.
///
/// The lock is a named mutex in the local namespace of the session the process runs in.
///
/// A save that cannot obtain the lock does not fail; it goes ahead without the lock.
/// </summary>
internal sealed class ConfigFileLock : IDisposable
{
    /// <summary>
    /// The name sits in the session-local namespace, so only processes of the same logon session
    /// wait for each other.
    /// </summary>
    private const string MutexName = @"Local\FenviLio.Configuration";

    /// <summary>
    /// A save waits at most this long for another process before it writes without the lock.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    private Mutex? _mutex;
    /// <summary>
    /// Only an owned mutex is released; releasing one not held would throw.
    /// </summary>
    private readonly bool _owned;

    private ConfigFileLock(Mutex? mutex, bool owned)
    {
        _mutex = mutex;
        _owned = owned;
    }

    /// <summary>Acquires the lock, blocking until it is free or the timeout passes.
    ///
    /// Never throws and never returns null: a timeout or a broken lock yields an inactive lock whose
    /// <see cref="Dispose"/> does nothing.</summary>
    public static ConfigFileLock Acquire()
    {
        Mutex? mutex = null;
        try
        {
            // Opens the existing mutex or creates it unowned, so the WaitOne below is the only
            // point where the lock is taken.
            mutex = new Mutex(false, MutexName);

            bool owned;
            try
            {
                owned = mutex.WaitOne(Timeout);
            }
            catch (AbandonedMutexException)
            {
                // The previous owner died while holding it. The mutex is ours now and the protected object is
                // exactly as that process left it, which is no worse than the lock never having been contended.
                owned = true;
            }

            // On timeout the handle is closed at once and an inactive lock is returned, so the
            // caller saves regardless.
            if (!owned)
            {
                Internals.Log?.Warning("Another process is writing the configuration and did not finish within {0} seconds - saving without the cross-process lock.", Timeout.TotalSeconds);
                mutex.Dispose();
                return new ConfigFileLock(null, false);
            }

            return new ConfigFileLock(mutex, true);
        }
        catch (Exception e)
        {
            Internals.Log?.Warning("The cross-process configuration lock is not available ({0}) - saving without it.", e.Message);

            // The handle may be null if construction failed; a failing Dispose must not hide the
            // original error.
            try { mutex?.Dispose(); } catch { }

            return new ConfigFileLock(null, false);
        }
    }

    public void Dispose()
    {
        // An inactive lock, or one already disposed, does nothing, so Dispose may be called more
        // than once.
        if (_mutex == null) return;

        try
        {
            // ReleaseMutex throws when called from a thread other than the one that acquired it;
            // that is logged and the handle is still closed.
            if (_owned) _mutex.ReleaseMutex();
        }
        catch (Exception e)
        {
            Internals.Log?.Warning("Releasing the configuration lock failed: {0}", e.Message);
        }

        _mutex.Dispose();
        _mutex = null;
    }
}
