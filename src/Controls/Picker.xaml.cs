using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RtmsApp.Controls
{
    /// <summary>
    /// One choice of a <see cref="Picker"/>: the text shown and the value handed back when it is
    /// chosen.
    /// </summary>
    public class PickerItem
    {
        public string Text { get; set; }

        /// <summary>
        /// Handed back through <see cref="Picker.RetVal"/>; callers put an Action or a value here.
        /// </summary>
        public object RetVal { get; set; }

        public Brush TextBrush { get; set; } = Brushes.Black;
    }

    /// <summary>
    /// Small dialog that lists its items as buttons. Choosing one closes it with a true result and
    /// RetVal set to the item's RetVal; Cancel or closing the window gives false and leaves RetVal
    /// null.
    /// </summary>
    public partial class Picker : Window
    {
        public Picker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The choices, shown in the order they are added.
        /// </summary>
        public ItemCollection Items => PickerItems.Items;

        public object RetVal { get; private set; }

        /// <summary>
        /// Text shown above the choices; hidden while empty.
        /// </summary>
        public string Prompt
        {
            get => PromptText.Text;
            set
            {
                PromptText.Text = value;
                PromptText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is PickerItem item)
            {
                RetVal = item.RetVal;
                DialogResult = true;
            }
        }
    }
}
