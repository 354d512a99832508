/*
 * Shows one of five view instances in a window, chosen by the view model's ViewType, and keeps a
 * scale factor sized to the window. Changing DataContext moves the PropertyChanged subscription to
 * the new view model, and each ViewType change sets ActiveView, which raises this window's own
 * PropertyChanged. Closing either hides the window or records a failed result before it closes.
 */
using RtmsApp.ALLERIA.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RtmsApp.Settings;
using static RtmsApp.ALLERIA.ViewModels.EZIVM;
using RtmsApp.ALLERIA.ViewModels;

namespace RtmsApp.ALLERIA;

public partial class ALLERIAWindow : Window, INotifyPropertyChanged
{
	private ContentControl _ActiveView;

	/// <summary>
	/// Each view is built once with the window and reused on every switch, so a view keeps its
	/// state while hidden.
	/// </summary>
	private ALLERIASettingsView ALLERIASettingsVw { get; set; } = new ALLERIASettingsView();
	private ALLERIAPickupView ALLERIAPickupVw { get; set; } = new ALLERIAPickupView();
	private ALLERIATimingView ALLERIATimingVw { get; set; } = new ALLERIATimingView();
	private ALLERIAInstView ALLERIAInstVw { get; set; } = new ALLERIAInstView();
	private EZITSIView EZITSIVw { get; set; } = new EZITSIView();

	public ALLERIAWindow()
	{
		InitializeComponent();

		DataContextChanged += ALLERIAWindow_DataContextChanged;
	}
	private void ALLERIAWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		// Detaching from the old view model stops a replaced model from still driving this window.
		if (e.OldValue is EZIVM oldVM)
			oldVM.PropertyChanged -= EZIVM_PropertyChanged;

		if (e.NewValue is EZIVM newVM)
			newVM.PropertyChanged += EZIVM_PropertyChanged;
	}

	private void EZIVM_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (DataContext is EZIVM)
		{
			if (e.PropertyName == nameof(EZIVM.ViewType))
				OnChangedViewType();
		}
	}

	private void OnChangedViewType()
	{
		if (DataContext is EZIVM viewModel)
		{
			// A ViewType with no matching case leaves ActiveView as it was.
			switch (viewModel.ViewType)
			{
				case ALLERIAViews.Settings:
					ActiveView = ALLERIASettingsVw;
					break;
				case ALLERIAViews.Pickup:
					ActiveView = ALLERIAPickupVw;
					break;
				case ALLERIAViews.Timing:
					ActiveView = ALLERIATimingVw;
					break;
				case ALLERIAViews.Inst:
					ActiveView = ALLERIAInstVw;
					break;
				case ALLERIAViews.TSI:
					ActiveView = EZITSIVw;
					break;
			}
		}
	}
	public ContentControl ActiveView
	{
		get => _ActiveView;
		set => SetProperty(ref _ActiveView, value);
	}
	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		Keyboard.Focus(this);
		// The view model may have been set before the window loaded, when no ViewType change was
		// raised, so the view is chosen once here.
		OnChangedViewType();
	}
	private void Window_Closed(object sender, EventArgs e)
	{
	}

	#region Scaling
	private void MainGrid_SizeChanged(object sender, EventArgs e)
	{
		CalculateScale();
	}

	private void CalculateScale()
	{
		// The window is scaled against an 800 by 450 layout, using the smaller ratio so content
		// keeps its proportions: at 1600 by 600 the ratios are 2 and 1.33, giving 1.33.
		double yScale = ActualHeight / 450f;
		double xScale = ActualWidth / 800f;
		double value = Math.Min(xScale, yScale);
		ScaleValue = (double)OnCoerceScaleValue(TheMainWindow, value);
	}

	#region DependencyProperty for scaling
	public double ScaleValue
	{
		get { return (double)GetValue(ScaleValueProperty); }
		set { SetValue(ScaleValueProperty, value); }
	}

	public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register("ScaleValue", typeof(double), typeof(ALLERIAWindow),
			new UIPropertyMetadata(1d, new PropertyChangedCallback(OnScaleValueChanged), new CoerceValueCallback(OnCoerceScaleValue)));

	private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
	{
		if (o is ALLERIAWindow window)
			window.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
	}

	private static object OnCoerceScaleValue(DependencyObject o, object value)
	{
		if (o is ALLERIAWindow window)
			return window.OnCoerceScaleValue((double)value);
		else
			return value;
	}
	protected virtual double OnCoerceScaleValue(double value)
	{
		// A NaN size gives the default of 1, and any other value is held at 0.1 or more, so a
		// zero-sized window scales to 0.1.
		if (double.IsNaN(value))
			return (double)ScaleValueProperty.DefaultMetadata.DefaultValue;

		return Math.Max(0.1, value);
	}
	protected virtual void OnScaleValueChanged(double oldValue, double newValue)
	{
	}
	#endregion

	#region INotifyPropertyChanged code

	protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
	{
		// An equal value returns false without running onChanged or raising PropertyChanged.
		if (EqualityComparer<T>.Default.Equals(backingStore, value))
			return false;

		backingStore = value;
		onChanged?.Invoke();
		OnPropertyChanged(propertyName);
		return true;
	}

	public event PropertyChangedEventHandler PropertyChanged;
	protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	#endregion
	#endregion
	private void TheMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Under explicit shutdown, closing is cancelled and the window is only hidden. Otherwise a
		// fail result with empty strings is saved first.
		if (Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
		{
			e.Cancel = true;
			ALLERIAController.HideWindow();
			Visibility = Visibility.Hidden;
		}
		else
		{
			App.Driver.ALLERIA_SaveData("", PassFailTypes.Fail, "");
		}
	}

	private void MainGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		// LostFocus is raised on the focused element so its handlers run before focus is cleared
		// and given to DummyFocusScope.
		Keyboard.FocusedElement?.RaiseEvent(new RoutedEventArgs(Control.LostFocusEvent));

		Keyboard.ClearFocus();
		DummyFocusScope.Focus();
	}
}
