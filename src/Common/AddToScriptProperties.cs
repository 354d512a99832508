/*
 * Defines a WPF attached string property, AddToScriptCmdKey, so any UIElement can carry a command
 * key string in XAML or code. Elements that never had it set read back null.
 */
using System.Windows;

namespace RtmsApp.Common
{
    public class AddToScriptProperties
    {
        public static readonly DependencyProperty AddToScriptCmdKeyProperty =
            DependencyProperty.RegisterAttached("AddToScriptCmdKey", typeof(string), typeof(AddToScriptProperties),
            new PropertyMetadata(default(string)));

        public static void SetAddToScriptCmdKey(UIElement element, string value)
        {
            element.SetValue(AddToScriptCmdKeyProperty, value);
        }

        public static string GetAddToScriptCmdKey(UIElement element)
        {
            return (string)element.GetValue(AddToScriptCmdKeyProperty);
        }
    }
}
