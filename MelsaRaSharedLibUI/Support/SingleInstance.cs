using System.Threading;
using System.Windows;

namespace MelsaRa.Shared.Lib.UI.Support
{
    /// <summary>
    /// Keeps one instance of the application per user session. The first instance owns a named
    /// mutex and waits on a named event; a later start signals that event, and the first instance
    /// brings its main window to the front.
    /// </summary>
    public class SingleInstance
    {
        private readonly string _mutexName;
        private readonly string _eventName;
        private Mutex? _mutex;
        private EventWaitHandle? _activateEvent;
        private RegisteredWaitHandle? _registeredWait;

        public SingleInstance(Guid applicationId)
        {
            _mutexName = "Local\\" + applicationId.ToString("B") + "-instance";
            _eventName = "Local\\" + applicationId.ToString("B") + "-activate";
        }

        /// <summary>
        /// True when no other instance runs; this instance then starts listening for later
        /// starts. False when one does: with <paramref name="activateOther"/> that instance is
        /// asked to come to the front.
        /// </summary>
        public bool IsFirstInstanceOfApplication(bool activateOther)
        {
            if (_mutex != null)
            {
                return true;
            }

            var mutex = new Mutex(true, _mutexName, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();

                if (activateOther && EventWaitHandle.TryOpenExisting(_eventName, out EventWaitHandle? other))
                {
                    using (other)
                    {
                        other.Set();
                    }
                }

                return false;
            }

            _mutex = mutex;
            _activateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, _eventName);
            _registeredWait = ThreadPool.RegisterWaitForSingleObject(_activateEvent,
                (_, _) => ActivateMainWindow(), null, Timeout.Infinite, false);

            return true;
        }

        /// <summary>Stops listening and releases the mutex.</summary>
        public void DeInitialize()
        {
            _registeredWait?.Unregister(null);
            _registeredWait = null;

            _activateEvent?.Dispose();
            _activateEvent = null;

            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                _mutex = null;
            }
        }

        private static void ActivateMainWindow()
        {
            Application? app = Application.Current;
            app?.Dispatcher.BeginInvoke(() =>
            {
                Window? window = app.MainWindow;
                if (window == null)
                {
                    return;
                }

                window.Show();
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }

                window.Activate();
            });
        }
    }
}
