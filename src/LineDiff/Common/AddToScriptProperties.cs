/*
 * Registers an attached string property, AddToScriptCmdKey, that any UIElement can carry; the
 * static Set and Get pair store and read it through the element's dependency-property value store.
 */
using System.Windows;

namespace RtmsApp.LineDiff.Common
{
	public class AddToScriptProperties
	{
		/// <summary>
		/// With a null default, GetAddToScriptCmdKey returns null for elements where it was never
		/// set.
		/// </summary>
		public static readonly DependencyProperty AddToScriptCmdKeyProperty =
			DependencyProperty.RegisterAttached("AddToScriptCmdKey", typeof(string),
												typeof(AddToScriptProperties),
												new PropertyMetadata(null));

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
