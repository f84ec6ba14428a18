/*
 * Shows a hint made of a title, a text, an icon template and an optional down arrow, and raises a
 * bubbling AddClick routed event when its grid is clicked. Each shown value is a dependency
 * property, and the constructor makes the control its own DataContext so its XAML binds straight
 * to them. The add and remove accessors of AddClick keep a flag recording whether a handler was
 * attached through them.
 */
namespace MelsaRa.AutoBackup.LibUI.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// HintWhenEmpty.xaml - Code-behind file.
    /// </summary>
    public partial class HintWhenEmpty : UserControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title),
                                        typeof(string),
                                        typeof(HintWhenEmpty));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text),
                                        typeof(string),
                                        typeof(HintWhenEmpty));

        public static readonly DependencyProperty IconPathProperty =
            DependencyProperty.Register(nameof(IconPath),
                                        typeof(DataTemplate),
                                        typeof(HintWhenEmpty));

        /// <summary>
        /// Defaults to Hidden, so the arrow shows only when a caller sets it to Visible.
        /// </summary>
        public static readonly DependencyProperty ArrowDownVisibilityProperty =
            DependencyProperty.Register(nameof(ArrowDownVisibility),
                                        typeof(Visibility),
                                        typeof(HintWhenEmpty),
                                        new PropertyMetadata(Visibility.Hidden));

        /// <summary>
        /// Bubble routing lets an ancestor handle AddClick with AddHandler, without going through
        /// the accessor below.
        /// </summary>
        public static readonly RoutedEvent AddClickEvent =
            EventManager.RegisterRoutedEvent("AddClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HintWhenEmpty));

        public HintWhenEmpty()
        {
            // Must come first, because it creates the named elements such as GridToClick that the
            // constructor uses next.
            this.InitializeComponent();

            // set datacontext to self
            this.DataContext = this;

            if (this.addclick_subscribed == true)
            {
                this.GridToClick.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Set by the add accessor and cleared by any remove, so it does not count handlers.
        /// </summary>
        private bool addclick_subscribed = false;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public DataTemplate IconPath
        {
            get { return (DataTemplate)GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }

        public Visibility ArrowDownVisibility
        {
            get { return (Visibility)GetValue(ArrowDownVisibilityProperty); }
            set { SetValue(ArrowDownVisibilityProperty, value); }
        }

        /// <summary>
        /// Handlers are stored on the element through AddHandler rather than in a delegate field,
        /// so the routed event system calls them when the event is raised.
        /// </summary>
        public event RoutedEventHandler AddClick
        {
            add
            {
                this.AddHandler(AddClickEvent, value);
                this.addclick_subscribed = true;
            }

            remove
            {
                this.RemoveHandler(AddClickEvent, value);
                // Reset even if other handlers remain; clicks are raised regardless.
                this.addclick_subscribed = false;
            }
        }

        private void RaiseAddClickEvent()
        {
            this.RaiseEvent(new RoutedEventArgs(AddClickEvent));
        }

        /// <summary>
        /// Lets a derived class raise the same routed event.
        /// </summary>
        protected void OnAddClick()
        {
            this.RaiseAddClickEvent();
        }

        /// <summary>
        /// Wired to the grid's left mouse button, so the whole area is clickable; the event is
        /// always raised, since a parent's handler for the bubbling event does not pass the accessor.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseAddClickEvent();
        }
    }
}
