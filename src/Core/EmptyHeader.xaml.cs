/*
 * A title-bar control for a borderless window: it drags, minimizes or closes whatever Window is
 * assigned to Wnd. Each action does nothing while Wnd is null. ButtonsVisibility is a dependency
 * property, defaulting to Visible, so XAML can bind or style it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Core
{
    public partial class EmptyHeader : UserControl
    {
        public Window Wnd { get; set; }

        public Visibility ButtonsVisibility
        {
            get => (Visibility)GetValue(ButtonsVisibilityProperty);
            set => SetValue(ButtonsVisibilityProperty, value);
        }

        public static readonly DependencyProperty ButtonsVisibilityProperty =
            DependencyProperty.Register("ButtonsVisibility", typeof(Visibility), typeof(EmptyHeader),
            new PropertyMetadata(Visibility.Visible));
        
        public EmptyHeader()
        {
            InitializeComponent();
            // The inner buttons exist only after InitializeComponent, so the Click handlers are
            // attached here, after it.
            buttons.minimizeButton.Click += MinimizeButton_Click;
            buttons.closeButton.Click += CloseButton_Click;
        }

        #region Events

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Wnd?.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Wnd?.Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (Wnd != null)
                Wnd.WindowState = WindowState.Minimized;
        }

        #endregion
    }
}
