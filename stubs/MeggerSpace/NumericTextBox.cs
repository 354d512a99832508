// Stand-in for the maker's MeggerSpace UI library (not available here): its numeric text boxes,
// as RtmsApp tells them apart from plain text boxes.
namespace MeggerSpace
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Text box for numbers. The app gives it its own focus handling, and in touch mode opens the
    /// Keypad when it is tapped.
    /// </summary>
    public class NumericTextBox : TextBox
    {
    }

    /// <summary>
    /// Numeric text box that is always filled through the Keypad: a click opens it with the box's
    /// text, and the value entered replaces the text. In touch mode the app opens the Keypad.
    /// </summary>
    public class KeypadTextBox : NumericTextBox
    {
        /// <summary>
        /// The preview is used because the text box handles the click itself.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (e.Handled || mg.m_bTouchMode)
                return;

            var binding = GetBindingExpression(TextProperty);
            Keypad kp = new Keypad { KeypadValue = Text, ValidationRules = binding?.ParentBinding.ValidationRules };
            if (kp.ShowDialog() == true)
            {
                Text = kp.KeypadValue;
                binding?.UpdateSource();
            }
            e.Handled = true;
        }
    }
}
