/*
 * Turns the control's three button clicks into bubbling routed events so that a containing element
 * decides what happens next. Each XAML click handler raises a new RoutedEventArgs for its matching
 * registered event. The CLR event wrappers only add and remove handlers on those routed events,
 * and the control keeps no state of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
    /// <summary>
    /// Interaction logic for CreatePairControl.xaml
    /// </summary>
    public partial class CreatePairControl : UserControl
    {
        /// <summary>
        /// Bubble routing sends the event up the element tree from this control, so an ancestor can
        /// handle it in XAML or through AddHandler without holding a reference to this instance.
        /// </summary>
        public static readonly RoutedEvent AddBackupClickEvent = EventManager.RegisterRoutedEvent("AddBackupClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CreatePairControl));
        public static readonly RoutedEvent AddSyncClickEvent = EventManager.RegisterRoutedEvent("AddSyncClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CreatePairControl));
        public static readonly RoutedEvent BackClickEvent = EventManager.RegisterRoutedEvent("BackClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CreatePairControl));

        /// <summary>
        /// The accessors forward to the element's routed-handler store rather than a delegate
        /// field, so subscribers added here and handlers attached in XAML by the name
        /// "AddBackupClick" share one list.
        /// </summary>
        public event RoutedEventHandler AddBackupClick
        {
            add { AddHandler(AddBackupClickEvent, value); }
            remove { RemoveHandler(AddBackupClickEvent, value); }
        }

        public event RoutedEventHandler AddSyncClick
        {
            add { AddHandler(AddSyncClickEvent, value); }
            remove { RemoveHandler(AddSyncClickEvent, value); }
        }

        public event RoutedEventHandler BackClick
        {
            add { AddHandler(BackClickEvent, value); }
            remove { RemoveHandler(BackClickEvent, value); }
        }

        public CreatePairControl()
        {
            InitializeComponent();
        }

        private void Card_NewBackup_Click(object sender, RoutedEventArgs e)
        {
            // The inner click's e is not marked handled, so that Click keeps bubbling alongside
            // the new event.
            RaiseEvent(new RoutedEventArgs(AddBackupClickEvent));
        }

        private void Card_NewSync_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(AddSyncClickEvent));
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(BackClickEvent));
        }
    }
}
