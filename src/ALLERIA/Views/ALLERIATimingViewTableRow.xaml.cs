/*
 * Code-behind for one row of a timing table. The row exposes five dependency properties that a
 * parent sets or binds: the view model, the configuration, the timing settings, the row's settings
 * and the row's results. The constructor makes the row its own DataContext, so the row's XAML
 * bindings resolve against those five properties. Their change callbacks are empty, so new values
 * reach the visuals only through bindings. A SetProperty and OnPropertyChanged pair raises the
 * row's own PropertyChanged event.
 */
using RtmsApp.ALLERIA.Models.Timing;
using RtmsApp.ALLERIA.ViewModels;
using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.ALLERIA.Views
{
    /// <summary>
    /// Interaction logic for ALLERIATimingViewTableRow.xaml
    /// </summary>
    public partial class ALLERIATimingViewTableRow : UserControl
    {
        #region Properties Events
        /// <summary>
        /// Registered with a null default. WPF calls OnTheEZIVMPropertyChanged on every value
        /// change, but that callback does nothing.
        /// </summary>
        public static readonly DependencyProperty TheEZIVMProperty = DependencyProperty.Register(
            "TheEZIVM", typeof(EZIVM), typeof(ALLERIATimingViewTableRow), new PropertyMetadata(null, OnTheEZIVMPropertyChanged));

        /// <summary>
        /// Bindings and XAML setters call GetValue and SetValue directly and bypass this wrapper,
        /// so logic added here would not run for bound values.
        /// </summary>
        public EZIVM TheEZIVM
        {
            get { return (EZIVM)GetValue(TheEZIVMProperty); }
            set { SetValue(TheEZIVMProperty, value); }
        }

        /// <summary>
        /// Static callback in which d is the row whose value changed. Cast d to reach instance
        /// members if behavior is added here.
        /// </summary>
        private static void OnTheEZIVMPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same pattern as TheEZIVM: null default, with a callback that has an empty body.
        /// </summary>
        public static readonly DependencyProperty RtmsCfgProperty = DependencyProperty.Register(
            "RtmsCfg", typeof(RTMSCfgModel), typeof(ALLERIATimingViewTableRow), new PropertyMetadata(null, OnRtmsCfgPropertyChanged));

        public RTMSCfgModel RtmsCfg
        {
            get { return (RTMSCfgModel)GetValue(RtmsCfgProperty); }
            set { SetValue(RtmsCfgProperty, value); }
        }

        private static void OnRtmsCfgPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Timing settings shared by the table. Same registration pattern with a null default.
        /// </summary>
        public static readonly DependencyProperty TimSettingsProperty = DependencyProperty.Register(
            "TimSettings", typeof(ALLERIATimingSettingsModel), typeof(ALLERIATimingViewTableRow), new PropertyMetadata(null, OnTimSettingsPropertyChanged));

        public ALLERIATimingSettingsModel TimSettings
        {
            get { return (ALLERIATimingSettingsModel)GetValue(TimSettingsProperty); }
            set { SetValue(TimSettingsProperty, value); }
        }

        private static void OnTimSettingsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Settings for this single row. The null default means bindings on it show nothing until a
        /// parent supplies a value.
        /// </summary>
        public static readonly DependencyProperty RowSettingProperty = DependencyProperty.Register(
            "RowSetting", typeof(ALLERIATimingSettingsRowModel), typeof(ALLERIATimingViewTableRow), new PropertyMetadata(null, OnRowSettingPropertyChanged));

        public ALLERIATimingSettingsRowModel RowSetting
        {
            get { return (ALLERIATimingSettingsRowModel)GetValue(RowSettingProperty); }
            set { SetValue(RowSettingProperty, value); }
        }

        private static void OnRowSettingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Results for this single row. It is registered like the other properties and is updated
        /// only through SetValue or a binding.
        /// </summary>
        public static readonly DependencyProperty RowResultProperty = DependencyProperty.Register(
            "RowResult", typeof(ALLERIATimingResultsRowModel), typeof(ALLERIATimingViewTableRow), new PropertyMetadata(null, OnRowResultPropertyChanged));

        public ALLERIATimingResultsRowModel RowResult
        {
            get { return (ALLERIATimingResultsRowModel)GetValue(RowResultProperty); }
            set { SetValue(RowResultProperty, value); }
        }

        private static void OnRowResultPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion Properties Events

        public ALLERIATimingViewTableRow()
        {
            InitializeComponent();
            // Replaces any inherited DataContext. A binding that a parent places on this element
            // without an explicit Source, ElementName or RelativeSource therefore resolves against
            // the row itself, not the parent's data.
            DataContext = this;
        }


        #region Property Support

        /// <summary>
        /// Returns false and raises nothing when the default equality comparer finds the values
        /// equal (for example, an int backing field of 3 set to 3). Otherwise it stores the value
        /// and runs onChanged before raising the notification, so listeners see that side effect
        /// already applied.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Listeners attach here; OnPropertyChanged raises it with the changed property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called from a property setter, CallerMemberName supplies that property's name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion Property Support        
    }
}
