using System;
using System.Collections.Generic;
using System.Linq;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// The part of a batch that has not run yet, captured at the moment its
    /// pair was started.
    ///
    /// The interruption is not caused by the user: sleep, power loss or
    /// process stop. The rest of the batch is continued once the engine is
    /// back.
    ///
    /// Before each pair is taken along, its current settings are looked up
    /// again: a pair removed or disabled in between is dropped, and a pair
    /// whose last run changed since the batch was captured has already run.
    /// </summary>
    public sealed class BatchContinuation
    {
        private readonly IReadOnlyList<SyncPair> _rest;
        private readonly Func<Guid, SyncPair> _resolve;
        /// <summary>Last run of each pair when the batch was captured.</summary>
        private readonly Dictionary<Guid, DateTime> _lastRunAtStart = new Dictionary<Guid, DateTime>();

        /// <summary>
        /// Throws when index is outside the batch or names a null entry; null entries after it are
        /// left out of the rest.
        /// </summary>
        public BatchContinuation( IReadOnlyList<SyncPair> batch, int index, Func<Guid, SyncPair> resolve = null )
        {
            if ( batch == null )
                throw new ArgumentNullException( nameof( batch ) );
            if ( index < 0 || index >= batch.Count )
                throw new ArgumentOutOfRangeException( nameof( index ) );

            _resolve = resolve;
            Interrupted = batch[ index ] ?? throw new ArgumentException( "The batch contains no pair at this position", nameof( batch ) );
            // The rest is copied, so later changes to the batch list do not reach it.
            _rest = batch.Skip( index + 1 ).Where( p => p != null ).ToList();

            // What was current when the batch was formed: a later change of
            // the last run shows that a pair was carried to its end.
            _lastRunAtStart[ Interrupted.ID ] = (Resolve( Interrupted ) ?? Interrupted).DateLastRun;
            // A duplicate ID keeps the last value read; both reads come from the same resolve.
            foreach ( var p in _rest )
                _lastRunAtStart[ p.ID ] = (Resolve( p ) ?? p).DateLastRun;
        }

        /// <summary>The pair that was running when the interruption happened.</summary>
        public SyncPair Interrupted { get; }
        public IReadOnlyList<SyncPair> Rest => _rest;

        /// <summary>
        /// Whether the pairs after <see cref="Interrupted"/> are taken along as
        /// well.
        /// </summary>
        public Boolean IncludesRest { get; private set; }

        /// <summary>
        /// Despite its name, this turns on IncludesRest, so the pairs after the interrupted one are
        /// run as well.
        /// </summary>
        public void StopBatchHere()
            => IncludesRest = true;

        /// <summary>
        /// What the batch still holds when it is continued now: the interrupted
        /// pair itself and, when <see cref="IncludesRest"/> is set, the pairs
        /// behind it. Pairs removed, disabled or run since the batch was
        /// captured drop out.
        /// </summary>
        public IReadOnlyList<SyncPair> PairsToRun()
        {
            var result = new List<SyncPair>();
            AddIfOpen( Interrupted, result );
            if ( IncludesRest )
                foreach ( var pair in _rest )
                    AddIfOpen( pair, result );
            return result;
        }

        private void AddIfOpen( SyncPair pair, List<SyncPair> result )
        {
            // A pair removed or disabled in the meantime resolves to nothing.
            var current = Resolve( pair );
            if ( current == null )
                return;
            // A changed last run means the pair has run since the batch was captured.
            if ( _lastRunAtStart.TryGetValue( pair.ID, out var last ) && current.DateLastRun != last )
                return;
            // The resolved settings are added, not the captured object.
            result.Add( current );
        }

        /// <summary>
        /// Without a resolve function the captured pair is used as is, so nothing drops out and no
        /// last run can differ.
        /// </summary>
        private SyncPair Resolve( SyncPair pair )
        {
            if ( _resolve == null )
                return pair;
            var current = _resolve( pair.ID );
            // A disabled pair resolves to null just like a removed one.
            return current is { Enabled: false }
                ? null
                : current;
        }
    }

    /// <summary>The verdict of <see cref="PairBatch.Run"/>.</summary>
    public sealed class PairBatchResult
    {
        /// <summary>A pair was interrupted and stopped the batch.</summary>
        public Boolean StoppedBySystem { get; internal set; }
        /// <summary>The interrupted pair and the rest, for the continuation run; null if the batch was not interrupted.</summary>
        public BatchContinuation Continuation { get; internal set; }
        /// <summary>Pairs that were handed to the engine.</summary>
        public Int32 Started { get; internal set; }
        /// <summary>Pairs that were queued but resolved to nothing or to a disabled pair at their turn.</summary>
        public List<SyncPair> Dropped { get; } = new List<SyncPair>();
    }

    /// <summary>
    /// Loop of a run: one pair after another, and at the first interruption
    /// by the system the rest of the batch becomes a <see cref="BatchContinuation"/>.
    /// </summary>
    public static class PairBatch
    {
        /// <param name="resolve">Current settings for a pair ID; null for a removed pair.</param>
        public static PairBatchResult Run(
            IReadOnlyList<SyncPair> batch,
            Func<Boolean> stopRequested,
            Func<SyncPair, BatchContinuation, PairRunEnd> runPair,
            Func<Guid, SyncPair> resolve = null )
        {
            if ( batch == null )
                throw new ArgumentNullException( nameof( batch ) );
            if ( runPair == null )
                throw new ArgumentNullException( nameof( runPair ) );

            var result = new PairBatchResult();
            for ( var index = 0; index < batch.Count; index++ )
            {
                var queued = batch[ index ];
                if ( queued == null )
                    continue;

                // Checked before each pair that is not null, so a stop request lets the running
                // pair finish and starts no new one.
                if ( stopRequested != null && stopRequested() )
                    break;

                // Removed or disabled before its turn: skip it instead of
                // running the stored object.
                var current = queued;
                if ( resolve != null )
                {
                    current = resolve( queued.ID );
                    // Dropped pairs are not counted in Started.
                    if ( current == null || !current.Enabled )
                    {
                        Internals.Log?.Info( "Pair '{0}' was {1} while queued in this run - skipping it", queued.Name ?? String.Empty, current == null ? "deleted" : "disabled" );
                        result.Dropped.Add( queued );
                        continue;
                    }
                }

                // The batch is captured before the pair runs, so the rest of
                // it is known the moment the pair breaks off.
                var continuation = new BatchContinuation( batch, index, resolve );
                result.Started++;
                // Any end other than StoppedBySystem lets the loop go on to the next pair.
                if ( runPair( current, continuation ) == PairRunEnd.StoppedBySystem )
                {
                    continuation.StopBatchHere();
                    result.StoppedBySystem = true;
                    result.Continuation = continuation;
                    break;
                }
            }

            return result;
        }

        /// <summary>Default resolve: the currently configured pairs.</summary>
        public static SyncPair FindConfigured( List<SyncPair> configured, Guid id )
        {
            if ( configured == null || id == Guid.Empty )
                return null;
            // Searches a copy, so a change to the list during the search does not break the loop;
            // the first match wins.
            foreach ( var pair in configured.ToArray() )
                if ( pair != null && pair.ID == id )
                    return pair;
            return null;
        }
    }
}
