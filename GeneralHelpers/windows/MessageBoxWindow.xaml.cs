using System;
using System.Windows;
using System.Windows.Media;

namespace GeneralHelpers.windows
{
    /// <summary>
    /// The program's message box: shown modally, centred on its owner (a window or a control),
    /// on the owner's dispatcher, so it may be called from any thread.
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public enum MessageBoxWindowResult { OK, Cancel };

        private static ImageSource boxIcon;

        private MessageBoxWindowResult result = MessageBoxWindowResult.Cancel;

        private MessageBoxWindow(string title, string message, bool canCancel)
        {
            InitializeComponent();
            Title = title;
            messageText.Text = message;
            cancelButton.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            if (boxIcon != null)
            {
                Icon = boxIcon;
                icon.Source = boxIcon;
            }
        }

        /// <summary>
        /// The icon of every box shown from now on.
        /// </summary>
        public static void setIcon(ImageSource image)
        {
            boxIcon = image;
        }

        public static void ShowError(FrameworkElement owner, string message)
        {
            show(owner, "Error", message, false);
        }

        public static void ShowOK(FrameworkElement owner, string message)
        {
            show(owner, "", message, false);
        }

        /// <summary>
        /// OK when the user accepts, Cancel otherwise.
        /// </summary>
        public static MessageBoxWindowResult ShowWarning(FrameworkElement owner, string title, string message)
        {
            return show(owner, title, message, true);
        }

        private static MessageBoxWindowResult show(FrameworkElement owner, string title, string message, bool canCancel)
        {
            return owner.Dispatcher.Invoke(new Func<MessageBoxWindowResult>(() =>
            {
                MessageBoxWindow box = new MessageBoxWindow(title, message, canCancel);
                Window ownerWindow = owner as Window ?? Window.GetWindow(owner);
                if (ownerWindow != null && ownerWindow.IsVisible)
                {
                    box.Owner = ownerWindow;
                }
                box.Loaded += (s, e) => box.centreOn(owner);
                box.ShowDialog();
                return box.result;
            }));
        }

        private void centreOn(FrameworkElement owner)
        {
            PresentationSource source = PresentationSource.FromVisual(owner);
            if (source == null)
            {
                // an owner that is not on screen: the box stays where the system puts it
                return;
            }
            Point centre = owner.PointToScreen(new Point(owner.ActualWidth / 2, owner.ActualHeight / 2));
            centre = source.CompositionTarget.TransformFromDevice.Transform(centre);
            Left = centre.X - ActualWidth / 2;
            Top = centre.Y - ActualHeight / 2;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxWindowResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
