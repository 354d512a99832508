/*
 * Code-behind of a settings user control that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.LineDiff.Settings
{
    public partial class SettingsTransformerView : UserControl
    {
        public SettingsTransformerView()
        {
            this.InitializeComponent();
        }
    }
}
