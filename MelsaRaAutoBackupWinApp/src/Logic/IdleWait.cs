using System.ComponentModel;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
   /// <summary>
   /// Observable flag set by the UI scheduler while it defers an automatic-run trigger until
   /// the system is idle. Read by the tray wrapper to show
   /// a waiting icon and a "Waiting for idle" menu line.
   /// </summary>
   public sealed class IdleWait : INotifyPropertyChanged
   {
      public static IdleWait Instance { get; } = new IdleWait();

      private bool _isWaiting;
      private int _requiredMinutes;

      /// <summary>
      /// Private so the single Instance is the only object the wrapper observes.
      /// </summary>
      private IdleWait()
      {
      }

      public event PropertyChangedEventHandler PropertyChanged;

      public bool IsWaiting => _isWaiting;

      public int RequiredMinutes => _requiredMinutes;

      /// <summary>
      /// Published by the UI scheduler, possibly off the UI thread. No Dispatcher
      /// here - <see cref="PropertyChanged"/> subscribers (the wrapper) marshal if they must.
      /// </summary>
      public static void Publish(bool waiting, int requiredMinutes)
      {
         IdleWait p = Instance;
         // Skips when nothing changes; the minutes count only while waiting, so an update that
         // stays not waiting and changes only the minutes raises no event.
         if (p._isWaiting == waiting && !(waiting && p._requiredMinutes != requiredMinutes))
         {
            return;
         }

         // Both fields are plain and unsynchronized; readers on another thread may see one value
         // updated before the other.
         p._isWaiting = waiting;
         p._requiredMinutes = requiredMinutes;
         // Both properties are raised every time, even when only one changed.
         p.PropertyChanged?.Invoke(p, new PropertyChangedEventArgs(nameof(IsWaiting)));
         p.PropertyChanged?.Invoke(p, new PropertyChangedEventArgs(nameof(RequiredMinutes)));
      }
   }
}
