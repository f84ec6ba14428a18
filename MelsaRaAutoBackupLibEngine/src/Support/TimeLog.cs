/*
 * Measures copy progress once per second. Start checks the two required callbacks, clears all
 * state and starts a one-second timer. Each tick turns the copied-byte total into a per-second
 * delta, averages the last 30 deltas into AverageSpeedInBytesPerSecond and derives
 * EstimatedTimeLeftInSeconds from it; the optional read and written counters give 5-sample rates.
 * Stop and Continue pause and resume the timer without clearing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.Support;

public class TimeLog : ICloneable, IDisposable
{
    /// <summary>
    /// The copy-speed window holds 30 one-second deltas, so the average covers about the last half
    /// minute.
    /// </summary>
    private const int TIMELOG_MAXSNAPSHOTS = 30;
    private System.Timers.Timer Timer;
    private readonly Queue<long> Snapshots = new Queue<long>(TIMELOG_MAXSNAPSHOTS);
    private const int TIMELOG_RATESNAPSHOTS = 5;
    private readonly Queue<long> ReadSnapshots = new Queue<long>(TIMELOG_RATESNAPSHOTS);
    private readonly Queue<long> WriteSnapshots = new Queue<long>(TIMELOG_RATESNAPSHOTS);
    private long BytesReadTillLastCall;
    private long BytesWrittenTillLastCall;
    private long BytesCopiedTillLastCall;

    public Func<long> GetByteCopiedCallback { get; set; }

    public Func<long> GetTotalBytesToBeCopiedCallback { get; set; }

    public long EstimatedTimeLeftInSeconds { get; set; } = -1;
    public long AverageSpeedInBytesPerSecond { get; set; } = -1;

    public Func<long> GetBytesReadCallback { get; set; }

    public Func<long> GetBytesWrittenCallback { get; set; }

    public long ReadSpeedInBytesPerSecond { get; set; } = -1;

    public long WriteSpeedInBytesPerSecond { get; set; } = -1;

    public TimeLog()
    {
        Reset();
    }

    /// <summary>
    /// BytesCopiedTillLastCall is reset here too, so after a restart the first delta is measured
    /// from zero, where the new run's counter starts.
    /// </summary>
    private void Reset()
    {
        EstimatedTimeLeftInSeconds = -1;
        AverageSpeedInBytesPerSecond = -1;
        ReadSpeedInBytesPerSecond = -1;
        WriteSpeedInBytesPerSecond = -1;
        Snapshots.Clear();
        ReadSnapshots.Clear();
        WriteSnapshots.Clear();
        BytesReadTillLastCall = 0;
        BytesWrittenTillLastCall = 0;
        BytesCopiedTillLastCall = 0;
    }

    public void Start()
    {
        // Only the copied and total callbacks are required; the read and written callbacks may
        // stay null and then yield -1.
        if (GetByteCopiedCallback == null)
        {
            throw new Exception("GetByteCopiedCallback must not be null");
        }

        if (GetTotalBytesToBeCopiedCallback == null)
        {
            throw new Exception("GetTotalBytesToBeCopiedCallback must not be null");
        }

        Reset();
        // A timer from an earlier Start is disposed so that only one keeps ticking.
        Timer?.Dispose();
        Timer = new System.Timers.Timer(1000.0);
        Timer.Elapsed += TimerElapsed;
        Timer.Start();
    }

    private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (Snapshots.Count >= TIMELOG_MAXSNAPSHOTS)
        {
            Snapshots.Dequeue();
        }

        // --- EXAKTE Messung aus Stream-Zählern ---
        long totalRead = GetByteCopiedCallback();
        long deltaBytes = (totalRead - BytesCopiedTillLastCall);
        BytesCopiedTillLastCall = totalRead;
        Snapshots.Enqueue(deltaBytes);

        // Early on the average spans only the samples taken so far; after the first tick it equals
        // that single delta.
        AverageSpeedInBytesPerSecond = (long)Snapshots.ToList().Average();

        // --- Host-/Array-I/O-Rate aus Provider-Byte-Zählern (Diagnose) ---
        ReadSpeedInBytesPerSecond = UpdateRate(GetBytesReadCallback, ReadSnapshots, ref BytesReadTillLastCall);
        WriteSpeedInBytesPerSecond = UpdateRate(GetBytesWrittenCallback, WriteSnapshots, ref BytesWrittenTillLastCall);

        // Calculate estimated time based on average speed
        long remainingBytes = GetTotalBytesToBeCopiedCallback() - BytesCopiedTillLastCall;
        // Integer division: with 6,000 bytes remaining at 1,600 bytes per second the estimate is 3
        // seconds, not 3.75. A zero or negative average yields -1 instead of a division by zero.
        if (AverageSpeedInBytesPerSecond > 0)
        {
            var estimatedTime = TimeSpan.FromSeconds(remainingBytes / AverageSpeedInBytesPerSecond);
            EstimatedTimeLeftInSeconds = (long)Math.Round(estimatedTime.TotalSeconds);
        }
        else
        {
            EstimatedTimeLeftInSeconds = -1;
        }
    }

    /// <summary>
    /// Determines an instantaneous rate (bytes/second) from a monotonically growing
    /// byte counter, aggregated over the last <see cref="TIMELOG_RATESNAPSHOTS"/>
    /// seconds. Returns -1 if the counter is not available.
    /// </summary>
    private static long UpdateRate(Func<long> counter, Queue<long> snapshots, ref long lastValue)
    {
        // A missing counter, or one that throws, yields -1 for this tick and leaves the queue and
        // the last value untouched.
        if (counter == null) return -1;
        long current;
        try { current = counter(); } catch { return -1; }
        long delta = current - lastValue;
        // A counter that went backwards, for example from 5,000 to 3,000, counts as 0 bytes, and
        // 3,000 becomes the new baseline.
        if (delta < 0) delta = 0;
        lastValue = current;
        if (snapshots.Count >= TIMELOG_RATESNAPSHOTS) snapshots.Dequeue();
        snapshots.Enqueue(delta);
        return (long)snapshots.ToList().Average();
    }

    /// <summary>
    /// Stop and Continue need the Timer created by Start; the queues and counters are kept, so
    /// averaging resumes where it paused.
    /// </summary>
    public void Stop()
    {
        Timer.Stop();
    }

    public void Continue()
    {
        Timer.Start();
    }

    /// <summary>
    /// MemberwiseClone copies references, so the clone shares the Timer and the snapshot queues
    /// with the original.
    /// </summary>
    public object Clone() => MemberwiseClone();

    #region IDisposable pattern

    ~TimeLog()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private bool disposed;

    /// <summary>
    /// Only the explicit Dispose path releases the Timer; the finalizer passes false and only sets
    /// the flag. If Start never ran, Timer is null and the resulting exception is swallowed by the
    /// catch.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
            return;

        if (disposing)
        {
            try
            {
                Timer.Dispose();
            }
            catch
            {
                // Ignore if dispose fails
            }
        }

        disposed = true;
    }

    #endregion
}
