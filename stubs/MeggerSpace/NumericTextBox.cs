// Stand-in for the maker's MeggerSpace UI library (not available here): its numeric text boxes,
// as RtmsApp tells them apart from plain text boxes.
namespace MeggerSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Text box for numbers. The app gives it its own focus handling, and in touch mode opens the
    /// Keypad when it is tapped.
    /// </summary>
    public class NumericTextBox : TextBox
    {
    }

    /// <summary>
    /// Numeric text box filled through the Keypad.
    /// </summary>
    public class KeypadTextBox : NumericTextBox
    {
    }
}
