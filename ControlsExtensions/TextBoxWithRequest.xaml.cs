/*
 * TextBox that shows its text in a covering Label and keeps the editing host hidden until the
 * label is clicked. A click raises RequestEditingEvent, and handlers may set allow to false to
 * keep the box read-only; otherwise the editor is shown, focused and made writable. When the
 * content host loses focus, the label is shown again. Return moves focus to the next control, and
 * gaining focus puts the caret at the end of the text.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Data;
using GeneralHelpers;

namespace ControlsExtensions
{
    public class TextBoxWithRequest : TextBox
    {
        public event EventHandler<RequestEditingEventArgs> RequestEditingEvent;

        private Label CoveringTextBlock;
        private ScrollViewer ContentHost;
        private Border Bd;

        private Binding bindCoveringToText;

        public TextBoxWithRequest()
        {
            DefaultStyleKey = typeof(TextBoxWithRequest);
            Loaded += new RoutedEventHandler(TextBoxWithRequest_Loaded);
            GotFocus += new RoutedEventHandler(TextBoxWithRequest_GotFocus);
        }

        void TextBoxWithRequest_GotFocus(object sender, RoutedEventArgs e)
        {
            // For example, the text "abc" gives a SelectionStart of 3.
            SelectionStart = Text.Length;
        }

        private void TextBoxWithRequest_Loaded(object sender, RoutedEventArgs e)
        {
            // All three named parts are required, since they are dereferenced without checks.
            CoveringTextBlock = (Template.FindName("PART_CoveringTextBlock", this) as Label);
            ContentHost = (Template.FindName("PART_ContentHost", this) as ScrollViewer);
            Bd = (Template.FindName("Bd", this) as Border);

            CoveringTextBlock.MouseDown += new MouseButtonEventHandler(CoveringTextBlock_MouseDown);
            ContentHost.LostFocus += new RoutedEventHandler(ContentHost_LostFocus);

            ContentHost.Visibility = Visibility.Collapsed;

            // The one-way binding keeps the label content equal to Text without writing back.
            bindCoveringToText = new Binding();
            bindCoveringToText.Path = new PropertyPath(TextBox.TextProperty);
            bindCoveringToText.Source = this;
            bindCoveringToText.Mode = BindingMode.OneWay;
            CoveringTextBlock.SetBinding(ContentControl.ContentProperty, bindCoveringToText);

            Bd.BorderThickness = new Thickness(GeneralHelpers.Crisp.dpiFactor);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Focus moves before the base handling, which still receives the key.
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            base.OnKeyDown(e);
        }

        private void CoveringTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RequestEditingEventArgs req = new RequestEditingEventArgs();
            // allow defaults to true, so with no subscribers editing is granted.
            if (RequestEditingEvent != null) RequestEditingEvent(this, req);
            if (req.allow)
            {
                ContentHost.Visibility = Visibility.Visible;
                CoveringTextBlock.Visibility = Visibility.Collapsed;
                Focus();
                IsReadOnly = false;
            }
            else
            {
                ContentHost.Visibility = Visibility.Collapsed;
                CoveringTextBlock.Visibility = Visibility.Visible;
                IsReadOnly = true;
            }
        }

        private void ContentHost_LostFocus(object sender, RoutedEventArgs e)
        {
            CoveringTextBlock.Visibility = Visibility.Visible;
            // IsReadOnly is not reset here and keeps its last value until the next click decides
            // again.
            ContentHost.Visibility = Visibility.Collapsed;
        }
    }

    public class RequestEditingEventArgs : EventArgs
    {
        /// <summary>
        /// Handlers set this to false to refuse editing.
        /// </summary>
        public Boolean allow = true;

        public RequestEditingEventArgs()
            : base()
        {
        }
    }
}
