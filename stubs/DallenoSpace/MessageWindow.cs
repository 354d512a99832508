// Stand-in for the DallenoSpace MessageWindow, which can't be had here: a message with OK and, when
// asked for, Cancel.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace DallenoSpace
{
    public class MessageWindow : Window
    {
        /// <summary>
        /// With <paramref name="showNow"/> the window is shown at once, modeless; otherwise the caller shows it,
        /// and OK closes it with true, Cancel with false.
        /// </summary>
        public MessageWindow(string message, bool showCancel, bool showNow, string fontSize)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            FontSize = double.Parse(fontSize, CultureInfo.InvariantCulture);
            Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 100, Margin = new Thickness(4) };
            ok.Click += (sender, e) =>
            {
                if (showNow)
                    Close();
                else
                    DialogResult = true;
            };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 100, Margin = new Thickness(4) };
            cancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 800 });
            panel.Children.Add(buttons);
            Content = panel;
            if (showNow)
                Show();
        }
    }
}
