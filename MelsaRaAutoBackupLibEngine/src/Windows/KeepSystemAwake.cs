using System;
using System.Runtime.InteropServices;

namespace MelsaRa.AutoBackup.LibEngine.Windows
{
    /// <summary>
    /// Keeps the system from going to sleep while the object lives on the thread that created it;
    /// disposing it lets the system sleep again. Does nothing off Windows.
    /// </summary>
    public sealed class KeepSystemAwake : IDisposable
    {
        private const uint EsContinuous = 0x80000000;
        private const uint EsSystemRequired = 0x00000001;

        private bool _active;

        public KeepSystemAwake()
        {
            if (OperatingSystem.IsWindows())
                _active = SetThreadExecutionState(EsContinuous | EsSystemRequired) != 0;
        }

        public void Dispose()
        {
            if (!_active)
                return;
            _active = false;
            SetThreadExecutionState(EsContinuous);
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);
    }
}
