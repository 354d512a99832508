using RtmsApp.Settings;
using System.Windows;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Dialog that edits a copy of a test's binary input settings. The copy is written back to
    /// the given settings only when the check button is pressed.
    /// </summary>
    public partial class BinaryInputView : Window
    {
        private readonly BinaryInputSettingsModel _binaryInput;

        public BinaryInputSettingsModel Input { get; }

        public BinaryInputView(BinaryInputSettingsModel BinaryInput)
        {
            InitializeComponent();
            _binaryInput = BinaryInput;
            Input = new BinaryInputSettingsModel(BinaryInput);
            DataContext = this;
        }

        private void Check_Button_Click(object sender, RoutedEventArgs e)
        {
            _binaryInput.Copy(Input);
            DialogResult = true;
        }
    }
}
