using System.Windows;
using System.Windows.Input;
using System.ServiceModel.Channels;
using System;
using RtmsApp.Settings;
using System.ComponentModel;
using System.Windows.Controls;
using System.Linq;

namespace RtmsApp.LineDiff.MainWindow
{
    /// <summary>
    /// Interaction logic for LineDiffMainWindow.xaml
    /// </summary>
    public partial class LineDiffMainWindow : Window
    {
        #region - CTOR -
        public LineDiffMainWindow()
        {
            InitializeComponent();
            var viewModel = new LineDiffMainWindowViewModel();
            // The frame navigates to each page the view model shows, so the pages get the
            // NavigationService their Loaded handlers use.
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(LineDiffMainWindowViewModel.CurrentPage) && viewModel.CurrentPage != null)
                    MainFrame.Navigate(viewModel.CurrentPage);
            };
            DataContext = viewModel;
        }
        #endregion
        #region - Events -
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this);
        }
        private void Window_Closed(object sender, EventArgs e) { }
        #endregion

        #region - Known Dependency Properties -

        /// <summary>
        /// The default scale is 1.0, and every set passes through the coerce callback.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register(
            "ScaleValue", typeof(double), typeof(LineDiffMainWindow),
            new UIPropertyMetadata(1.0, OnScaleValueChanged, OnCoerceScaleValue));

        #endregion
        #region - Properties -
        public double ScaleValue
        {
            get { return (double)GetValue(ScaleValueProperty); }
            set { SetValue(ScaleValueProperty, value); }
        }
        #endregion

        #region - Event Handlers -

        /// <summary>
        /// Called when [coerce scale value].
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            // Forwards to the virtual instance coercion; any other object gets the value back
            // unchanged.
            if (o is LineDiffMainWindow mainWindow)
                return mainWindow.OnCoerceScaleValue((double)value);
            return value;
        }

        private void MainGrid_SizeChanged(object sender, EventArgs e)
        {
            CalculateScale();
        }

        /// <summary>
        /// Called when [scale value changed].
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is LineDiffMainWindow mainWindow)
                mainWindow.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }
        #endregion

        #region - Private Methods -

        /// <summary>
        /// Called when [coerce scale value].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected virtual double OnCoerceScaleValue(double value)
        {
            // NaN falls back to 1.0, and anything lower is raised to 0.1, so the layout transform
            // never reaches zero or a negative size.
            if (double.IsNaN(value))
                return 1.0f;
            value = System.Math.Max(0.1, value);
            return value;
        }

        /// <summary>
        /// Called when [scale value changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue) { }

        private void CalculateScale()
        {
            // 800 by 450 matches the design Width and Height in the XAML. Taking the smaller ratio
            // keeps the content inside the window: 1600x675 gives 2.0 and 1.5, so the scale is
            // 1.5. A zero size gives 0, which is raised to 0.1.
            double yScale = ActualHeight / 450.0f;
            double xScale = this.ActualWidth / 800.0f;
            double value = Math.Min(xScale, yScale);
            ScaleValue = (double)OnCoerceScaleValue(TheMainWindow, value);
        }

        private void TheMainWindow_Closing(object sender, CancelEventArgs e)
        {
            // In explicit-shutdown mode the close is cancelled and the window is hidden so it can
            // be shown again. Otherwise the close goes ahead and a Fail result is saved.
            if(Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
            {
                e.Cancel = true;
                LineDiffController.HideWindow();
                Visibility = Visibility.Hidden;
            }
            else
            {
                App.Driver.LineDiff_SaveData("", PassFailTypes.Fail, "");
            }

        }

        #endregion

        private void MainGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click on the grid gives keyboard focus back to the window.
            Keyboard.Focus(this);
        }
    }
}
