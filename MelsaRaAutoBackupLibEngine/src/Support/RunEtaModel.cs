using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaRa.AutoBackup.LibEngine.Support
{
    /// <summary>
    /// ETA for the total time of a run; the longer the run has been going the more its current
    /// speed counts against its long-horizon speed, which beats a single moving-average ETA that
    /// keeps restarting from zero every time the speed drops.
    /// </summary>
    public sealed class RunEtaModel
    {
        /// <summary>
        /// Window length 2 s: 8 windows make the short horizon of about 16 s, 150 windows the long
        /// one of about 5 min.
        /// </summary>
        public static readonly TimeSpan WindowLength = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan EarlyPhase = TimeSpan.FromSeconds(30);
        private const int ShortHorizonWindows = 8;
        private const int LongHorizonWindows = 150;
        private const double ShortHorizonWeight = 0.3;
        private const double ShortHorizonWeightEarly = 0.7;
        private static readonly TimeSpan MinimumMeasureTime = TimeSpan.FromSeconds(6);
        private static readonly TimeSpan StallThreshold = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan DisplayRiseTau = TimeSpan.FromSeconds(12);
        private static readonly TimeSpan DisplayFallTau = TimeSpan.FromSeconds(5);
        private const int SettledWindows = 6;
        private const double RateTrustFactor = 2;
        /// <summary>
        /// 4 MiB average per file is the line between a bytes window and a files window.
        /// </summary>
        private const long LargeFileBytes = 4L * 1024 * 1024;
        private const double LongHorizonQuantile = 0.35;

        private readonly struct Window
        {
            public Window(double seconds, long bytes, long files)
            {
                Seconds = seconds;
                Bytes = bytes;
                Files = files;
            }

            public double Seconds { get; }
            public long Bytes { get; }
            public long Files { get; }

            public double BytesPerSecond => Seconds > 0 ? Bytes / Seconds : 0;
            public double FilesPerSecond => Seconds > 0 ? Files / Seconds : 0;

            // A window measures content speed when it moved large files on average, and file speed
            // when it moved small ones.
            public bool IsAboutBytes => Bytes > 0 && (Files == 0 || Bytes / Files >= LargeFileBytes);
            public bool IsAboutFiles => Files > 0 && (Bytes == 0 || Bytes / Files < LargeFileBytes);
        }

        private readonly List<Window> _windows = new List<Window>();
        private TimeSpan _windowStart = TimeSpan.Zero;
        private long _windowStartBytes;
        private long _windowStartFiles;
        private long _lastBytes;
        private long _lastFiles;
        private TimeSpan _lastProgressAt = TimeSpan.Zero;
        private TimeSpan _lastObservedAt = TimeSpan.Zero;
        private double? _displaySeconds;
        private TimeSpan _displayUpdatedAt = TimeSpan.MinValue;
        // The rates a live estimate was last computed from. A transfer segment that ends between
        // two heartbeats leaves no measurable rate for a moment, but the position did not jump
        // while that happened, so the display falls back to the last one measured instead of
        // inventing a hundred-times-larger ETA over a two-second glitch.
        private double? _lastKnownByteRate;
        private double? _lastKnownFileRate;

        public long TotalBytes { get; private set; }
        public long TotalFiles { get; private set; }
        public EtaConfidence Confidence { get; private set; }
        public double BytesPerSecond { get; private set; }
        public double FilesPerSecond { get; private set; }

        public void SetTotals(long totalBytes, long totalFiles)
        {
            TotalBytes = Math.Max(0, totalBytes);
            TotalFiles = Math.Max(0, totalFiles);
        }

        public void Observe(TimeSpan elapsed, long bytesDone, long filesDone)
        {
            if (bytesDone < 0)
                bytesDone = 0;
            if (filesDone < 0)
                filesDone = 0;
            // When a counter goes backwards a new transfer has started, so everything is reset
            // before the new position is taken in.
            if (bytesDone < _lastBytes || filesDone < _lastFiles)
            {
                Reset();
                _windowStart = elapsed;
            }

            if (bytesDone > _lastBytes || filesDone > _lastFiles)
                _lastProgressAt = elapsed;
            _lastBytes = bytesDone;
            _lastFiles = filesDone;
            _lastObservedAt = elapsed;

            // A window closes at the first observation at least 2 s after it opened, so its
            // Seconds can be longer than 2 and the rate divides by the real span.
            double seconds = (elapsed - _windowStart).TotalSeconds;
            if (seconds >= WindowLength.TotalSeconds)
            {
                _windows.Add(new Window(seconds, bytesDone - _windowStartBytes, filesDone - _windowStartFiles));
                // Only the newest 150 windows are kept.
                if (_windows.Count > LongHorizonWindows)
                    _windows.RemoveRange(0, _windows.Count - LongHorizonWindows);

                _windowStart = elapsed;
                _windowStartBytes = bytesDone;
                _windowStartFiles = filesDone;
            }
        }

        public double? EstimateSeconds(TimeSpan elapsed)
        {
            long remainingBytes = Math.Max(0, TotalBytes - _lastBytes);
            long remainingFiles = Math.Max(0, TotalFiles - _lastFiles);
            if (TotalBytes <= 0 && TotalFiles <= 0)
            {
                Confidence = EtaConfidence.Unknown;
                return null;
            }

            if (remainingBytes <= 0 && remainingFiles <= 0)
            {
                Confidence = EtaConfidence.Settled;
                return 0;
            }

            // A lock or a busy bridge task can hold the run for good. After the stall threshold the
            // remaining work no longer has a rate and the estimate has no foundation; the display
            // keeps the last value instead of drifting further into fiction every second.
            if (_lastProgressAt > TimeSpan.Zero || (_lastObservedAt > StallThreshold))
            {
                if (_lastObservedAt - _lastProgressAt >= StallThreshold)
                {
                    Confidence = EtaConfidence.Stalled;
                    return null;
                }
            }

            // Below the minimum measure time there is no rate yet where the startup spike has already
            // died; extrapolating linearly over the whole startup shows no ETA instead of a
            // hundred-times-too-optimistic one.
            if (elapsed < MinimumMeasureTime || _windows.Count == 0)
            {
                Confidence = EtaConfidence.Unknown;
                return null;
            }

            double shortWeight = elapsed < EarlyPhase ? ShortHorizonWeightEarly : ShortHorizonWeight;
            // Each rate uses only its own kind of window; a run of small files gives no byte rate,
            // and the last known one fills in.
            double? byteRate = BlendedRate(w => w.IsAboutBytes, w => w.BytesPerSecond, shortWeight);
            double? fileRate = BlendedRate(w => w.IsAboutFiles, w => w.FilesPerSecond, shortWeight);
            if (byteRate > 0)
                _lastKnownByteRate = byteRate;
            if (fileRate > 0)
                _lastKnownFileRate = fileRate;
            byteRate ??= _lastKnownByteRate;
            fileRate ??= _lastKnownFileRate;
            BytesPerSecond = byteRate ?? 0;
            FilesPerSecond = fileRate ?? 0;
            // Bytes and files are worked through sequentially; the slower number is the expected
            // end.
            double? byteEstimate = remainingBytes <= 0 ? null : (byteRate is > 0 ? remainingBytes / byteRate : null);
            double? fileEstimate = remainingFiles <= 0 ? null : (fileRate is > 0 ? remainingFiles / fileRate : null);
            // Example: 100 s by bytes and 40 s by files gives 100; when only one exists it is used
            // alone.
            double? seconds = byteEstimate is { } byteSeconds && fileEstimate is { } fileSeconds
                ? Math.Max(byteSeconds, fileSeconds)
                : byteEstimate ?? fileEstimate;
            if (seconds is null || double.IsNaN(seconds.Value) || double.IsInfinity(seconds.Value))
            {
                Confidence = EtaConfidence.Unknown;
                return null;
            }

            // Rough until 6 windows, about 12 s, have been measured.
            Confidence = _windows.Count >= SettledWindows ? EtaConfidence.Settled : EtaConfidence.Rough;
            return seconds;
        }

        /// <summary>
        /// A coarser number of seconds with no false precision and slow changes
        /// instead of jumps; the raw value keeps reacting to runs of huge and tiny files.
        /// </summary>
        public double? DisplaySeconds(TimeSpan elapsed)
        {
            double? raw = EstimateSeconds(elapsed);
            if (raw is null)
                return Confidence == EtaConfidence.Stalled ? _displaySeconds : null;

            // The first value and a finished run (0) are shown right away, without smoothing.
            if (_displaySeconds is null || raw.Value <= 0)
            {
                _displaySeconds = raw;
                _displayUpdatedAt = elapsed;
                return _displaySeconds;
            }

            double dtSeconds = _displayUpdatedAt == TimeSpan.MinValue
                ? 0
                : (elapsed - _displayUpdatedAt).TotalSeconds;
            _displayUpdatedAt = elapsed;
            if (dtSeconds <= 0)
                return _displaySeconds;

            double current = _displaySeconds.Value;
            double delta = raw.Value - current;
            TimeSpan tau = delta > 0 ? DisplayRiseTau : DisplayFallTau;
            // Exponential easing: a rise with 2 s passed moves 1 - e^(-2/12), about 15% of the
            // gap, and a fall about 33%, so a worse ETA creeps up and a better one comes in
            // faster.
            double factor = 1 - Math.Exp(-dtSeconds / tau.TotalSeconds);
            _displaySeconds = current + delta * factor;
            return _displaySeconds;
        }

        /// <summary>
        /// Starts the estimate again from scratch.
        /// </summary>
        public void Reset()
        {
            _windows.Clear();
            _windowStart = TimeSpan.Zero;
            _windowStartBytes = 0;
            _windowStartFiles = 0;
            _lastBytes = 0;
            _lastFiles = 0;
            _lastProgressAt = TimeSpan.Zero;
            _lastObservedAt = TimeSpan.Zero;
            _displaySeconds = null;
            _displayUpdatedAt = TimeSpan.MinValue;
            _lastKnownByteRate = null;
            _lastKnownFileRate = null;
            Confidence = EtaConfidence.Unknown;
            BytesPerSecond = 0;
            FilesPerSecond = 0;
        }

        private double? BlendedRate(Func<Window, bool> belongsHere, Func<Window, double> selector, double shortWeight)
        {
            List<Window> measured = _windows.Where(belongsHere).ToList();
            if (measured.Count == 0)
                return null;

            // The 35% quantile leans toward the slower windows, so short bursts count for less.
            double longHorizon = Quantile(measured.Select(selector), LongHorizonQuantile);
            int shortCount = Math.Min(ShortHorizonWindows, measured.Count);
            double shortHorizon = Median(measured.Skip(measured.Count - shortCount).Select(selector));
            // With 8 windows or fewer the short horizon already covers all of them, so there is
            // nothing to blend.
            if (measured.Count <= shortCount)
                return shortHorizon;

            double rate = shortWeight * shortHorizon + (1 - shortWeight) * longHorizon;
            if (longHorizon > 0)
                rate = Math.Clamp(rate, longHorizon / RateTrustFactor, longHorizon * RateTrustFactor);
            return rate;
        }

        public static double Median(IEnumerable<double> values)
        {
            List<double> ordered = values.ToList();
            if (ordered.Count == 0)
                return 0;
            ordered.Sort();
            int middle = ordered.Count / 2;
            // An even count averages the two middle values: {1,3,5,7} gives 4.
            return ordered.Count % 2 == 0 ? (ordered[middle - 1] + ordered[middle]) / 2 : ordered[middle];
        }

        public static double Quantile(IEnumerable<double> values, double quantile)
        {
            List<double> ordered = values.ToList();
            if (ordered.Count == 0)
                return 0;
            if (ordered.Count == 1)
                return ordered[0];

            ordered.Sort();
            // Linear interpolation: five sorted values at 0.35 give position 1.4, so 40% of the
            // way from the second value to the third.
            double position = Math.Clamp(quantile, 0, 1) * (ordered.Count - 1);
            int lower = (int)Math.Floor(position);
            int upper = Math.Min(lower + 1, ordered.Count - 1);
            return ordered[lower] + (ordered[upper] - ordered[lower]) * (position - lower);
        }
    }
}
