// Stand-in for the maker's MeggerSpace UI library (not available here): its on-screen number
// keypad dialog, with the members RtmsApp calls.
namespace MeggerSpace
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Dialog for entering a number by tapping keys. OK checks the value against the given
    /// validation rules and closes with true only when all of them pass.
    /// </summary>
    public class Keypad : Window
    {
        private readonly TextBox _display = new TextBox { FontSize = 22, Margin = new Thickness(4), HorizontalContentAlignment = HorizontalAlignment.Right };
        private readonly TextBlock _error = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, Margin = new Thickness(4), TextWrapping = TextWrapping.Wrap };

        /// <summary>
        /// The value shown on the keypad; after OK, the value entered.
        /// </summary>
        public string KeypadValue
        {
            get => _display.Text;
            set => _display.Text = value ?? "";
        }

        /// <summary>
        /// Rules the value must pass on OK; null means any value is taken.
        /// </summary>
        public Collection<ValidationRule> ValidationRules { get; set; }

        public Keypad()
        {
            Title = "Keypad";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            string sep = Properties.Resources.EffectiveCulture.NumberFormat.NumberDecimalSeparator;
            var keys = new UniformGrid { Columns = 3 };
            foreach (string key in new[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", "-", "0", sep, "C", "\u2190" })
                keys.Children.Add(MakeButton(key, () => Press(key, sep)));

            var ok = MakeButton("OK", Accept);
            ok.IsDefault = true;
            var cancel = MakeButton("Cancel", () => DialogResult = false);
            cancel.IsCancel = true;
            keys.Children.Add(ok);
            keys.Children.Add(cancel);

            var panel = new StackPanel { Width = 240 };
            panel.Children.Add(_display);
            panel.Children.Add(_error);
            panel.Children.Add(keys);
            Content = panel;
            Loaded += (s, e) => { _display.Focus(); _display.SelectAll(); };
        }

        private static Button MakeButton(string text, System.Action click)
        {
            var b = new Button { Content = text, Height = 48, Margin = new Thickness(2), FontSize = 18 };
            b.Click += (s, e) => click();
            return b;
        }

        /// <summary>
        /// "C" clears, the arrow deletes the last character, any other key is appended; a
        /// selected (fresh) value is replaced by the first key.
        /// </summary>
        private void Press(string key, string sep)
        {
            if (key == "C")
                KeypadValue = "";
            else if (key == "\u2190")
                KeypadValue = KeypadValue.Length > 0 ? KeypadValue.Substring(0, KeypadValue.Length - 1) : "";
            else if (_display.SelectionLength == KeypadValue.Length && KeypadValue.Length > 0)
                KeypadValue = key;
            else if (key != sep || !KeypadValue.Contains(sep))
                KeypadValue += key;
            _display.Select(KeypadValue.Length, 0);
            _error.Text = "";
        }

        private void Accept()
        {
            if (ValidationRules != null)
            {
                foreach (ValidationRule rule in ValidationRules)
                {
                    ValidationResult result = rule.Validate(KeypadValue, Properties.Resources.EffectiveCulture);
                    if (!result.IsValid)
                    {
                        _error.Text = result.ErrorContent?.ToString();
                        return;
                    }
                }
            }
            DialogResult = true;
        }
    }
}
