/*
 * Code-behind for a text-editing window that loads its XAML layout and holds a multiline flag,
 * true by default.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;

namespace RtmsApp.RelaySettings
{
	public partial class TextEditor : Window
	{
		public bool bMultiline
		{
			get { return _bMultiline; }
			set { _bMultiline = value; }
		}
		private bool _bMultiline = true;
		public TextEditor()
		{
			this.InitializeComponent();
		}
	}
}
