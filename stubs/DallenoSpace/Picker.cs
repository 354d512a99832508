// Stand-in for the DallenoSpace Picker, which can't be had here: a small dialog that lists texts and
// returns the one clicked.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DallenoSpace
{
    public class Picker : Window
    {
        private readonly TextBlock m_PromptText = new TextBlock { TextWrapping = TextWrapping.Wrap };

        /// <summary>
        /// The text clicked; the dialog closes with true when one is clicked.
        /// </summary>
        public string RetValStr { get; private set; } = "";

        /// <summary>
        /// A line shown above the list.
        /// </summary>
        public string Prompt
        {
            get { return m_PromptText.Text; }
            set { m_PromptText.Text = value; }
        }

        public Picker(List<string> items, double width)
        {
            Width = width;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowStyle = WindowStyle.ToolWindow;
            ListBox list = new ListBox { ItemsSource = items };
            list.SelectionChanged += (sender, e) =>
            {
                RetValStr = (string)list.SelectedItem;
                DialogResult = true;
            };
            StackPanel panel = new StackPanel();
            panel.Children.Add(m_PromptText);
            panel.Children.Add(list);
            Content = panel;
        }
    }
}
