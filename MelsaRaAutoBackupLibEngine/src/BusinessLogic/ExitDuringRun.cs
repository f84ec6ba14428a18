using System;
using System.Threading.Tasks;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic
{
    /// <summary>
    /// Decides, in the order the user is asked in, whether running work
    /// may be abandoned on exit.
    /// </summary>
    public static class ExitDuringRun
    {
        /// <summary>
        /// The work being stopped; only its running state, whether it can stop, the stop itself and
        /// a bounded wait are used.
        /// </summary>
        public interface IRunningWork
        {
            bool IsRunning { get; }
            bool CanStop { get; }
            void Stop();
            Task<bool> WaitUntilStoppedAsync( TimeSpan timeout );
        }

        /// <summary>
        /// The user's side of the decision: confirming the stop, and being told
        /// that the work could not be stopped.
        /// </summary>
        public interface IQuestions
        {
            bool ConfirmStopAndExit();
            void ReportNotStopped();
        }

        /// <summary>
        /// How long one engine is waited for after a stop.
        /// </summary>
        public static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds( 60 );

        /// <summary>
        /// Returns true only when nothing runs, the work ends on its own after confirmation, or it
        /// stops within the timeout; every other path returns false.
        /// </summary>
        public static async Task<bool> MayExitAsync( IRunningWork work, IQuestions questions, TimeSpan timeout )
        {
            if ( work == null )
                throw new ArgumentNullException( nameof( work ) );
            if ( questions == null )
                throw new ArgumentNullException( nameof( questions ) );

            if ( !work.IsRunning )
                return true;

            // Work that cannot be stopped is reported without asking for confirmation.
            if ( !work.CanStop )
            {
                questions.ReportNotStopped();
                return false;
            }

            if ( !questions.ConfirmStopAndExit() )
                return false;

            // It finished on its own between the answer and the check.
            if ( !work.IsRunning )
                return true;
            work.Stop();

            // ConfigureAwait(true) resumes on the caller's context, so ReportNotStopped runs where
            // the questions were asked.
            if ( await work.WaitUntilStoppedAsync( timeout ).ConfigureAwait( true ) )
                return true;

            questions.ReportNotStopped();
            return false;
        }
    }
}
