/*
 * Code-behind for a view of TSI results per fault type, which expects an EZIVM as its DataContext.
 * When the DataContext changes, it moves settings subscriptions from the old view model to the new
 * one. It then wraps the model's FaultTypeResults in the default collection view, filtered by the
 * enabled fault types, and announces the new view and both header strings. Later changes to the
 * enabled flags re-run the filter. A change to EMTSIType re-announces the headers so bindings
 * re-read TSIPickup and TSIDropout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RtmsApp.ALLERIA.Models;
using RtmsApp.ALLERIA.Models.TSI;
using RtmsApp.ALLERIA.ViewModels;
using RtmsApp.Properties;
using RtmsApp.Settings;
using static RtmsApp.ALLERIA.Models.TSI.EZITSIResultsPerFaultTypeModel;

namespace RtmsApp.ALLERIA.Views
{
    /// <summary>
    /// Interaction logic for EZITSIView.xaml
    /// </summary>
    public partial class EZITSIView : UserControl, INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Built fresh on each read: the pickup value gets two decimals in the current culture (1.5
        /// becomes "1.50") and is inserted into the resource format string. Returns null when the
        /// DataContext is not an EZIVM.
        /// </summary>
        public string TSIPickupACOutputHeader
        {
            get
            {
                EZIVM vm = (DataContext as EZIVM);
                if (vm != null)
                {
                    string pickupAmps = string.Format("{0:F2}", vm.TSIPickup);
                    return string.Format(RtmsApp.Properties.Resources.Pickup_AC_output_Amps_Fmt, pickupAmps);
                }
                return null;
            }
        }

        /// <summary>
        /// Works like the pickup header but reads TSIDropout. Bindings see a new text only after a
        /// PropertyChanged for this name.
        /// </summary>
        public string TSIDropoutACOutputHeader
        {
            get
            {
                EZIVM vm = (DataContext as EZIVM);
                if (vm != null)
                {
                    string dropoutAmps = string.Format("{0:F2}", vm.TSIDropout);
                    return string.Format(RtmsApp.Properties.Resources.DropOut_AC_output_Amps_Fmt, dropoutAmps);
                }
                return null;
            }
        }
        #endregion properties

        /// <summary>
        /// A plain auto-property, so callers must raise PropertyChanged after assigning it.
        /// GetDefaultView returns the same view to every caller for the same collection, so its
        /// Filter also applies to other controls bound directly to FaultTypeResults.
        /// </summary>
        public ICollectionView EnabledRows { get; set; }

        public EZITSIView()
        {
            InitializeComponent();
            // Runs on every DataContext change, including the first value inherited from the
            // parent.
            DataContextChanged += EZITSIView_DataContextChanged;
        }

        private void EZITSIView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first keeps events from the replaced view model's settings from
            // refreshing this view. Subscriptions stay tied to the settings objects that existed
            // at the time of the switch.
            EZIVM oldVM = (e.OldValue as EZIVM);
            if (oldVM != null)
            {
                oldVM.ALLERIASettings.EnabledFaultTypes.PropertyChanged -= ALLERIASettingsEnabledFaultTypes_PropertyChanged;
                oldVM.ALLERIASettings.PropertyChanged -= ALLERIASettings_PropertyChanged;
            }

            EZIVM newVm = (e.NewValue as EZIVM);
            if (newVm != null)
            {
                newVm.ALLERIASettings.PropertyChanged += ALLERIASettings_PropertyChanged;
                newVm.ALLERIASettings.EnabledFaultTypes.PropertyChanged += ALLERIASettingsEnabledFaultTypes_PropertyChanged;
            }

            // DataContext already holds e.NewValue here, so this branch covers the same view model
            // that was just subscribed.
            EZIVM vm = (DataContext as EZIVM);
            if (vm != null)
            {
                EnabledRows = CollectionViewSource.GetDefaultView(vm.TSIResults.FaultTypeResults);
                EnabledRows.Filter = FilterVisibleRows;
                // Applies the filter at once, because setting Filter alone may leave rows from an
                // earlier state visible.
                EnabledRows.Refresh();
                OnPropertyChanged("EnabledRows");

                OnPropertyChanged("TSIPickupACOutputHeader");
                OnPropertyChanged("TSIDropoutACOutputHeader");
            }
            else
            {
                // With no view model, clearing the view empties the bound list, and the headers
                // re-read as null.
                EnabledRows = null;
                OnPropertyChanged("EnabledRows");
                OnPropertyChanged("TSIPickupACOutputHeader");
                OnPropertyChanged("TSIDropoutACOutputHeader");
            }
        }

        /// <summary>
        /// Only EMTSIType triggers a header refresh; every other settings property is ignored here.
        /// </summary>
        private void ALLERIASettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ALLERIASettingsModel)
            {
                switch (e.PropertyName)
                {
                    case nameof(ALLERIASettingsModel.EMTSIType):
                        OnPropertyChanged("TSIPickupACOutputHeader");
                        OnPropertyChanged("TSIDropoutACOutputHeader");
                        break;
                }
            }
        }

        /// <summary>
        /// Any of the eight per-fault-type flags makes every row pass through FilterVisibleRows
        /// again. Other property names are ignored.
        /// </summary>
        private void ALLERIASettingsEnabledFaultTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is EnabledFaultTypes)
            {
                switch (e.PropertyName)
                {
                    case nameof(EnabledFaultTypes.IsEnabledA):
                    case nameof(EnabledFaultTypes.IsEnabledB):
                    case nameof(EnabledFaultTypes.IsEnabledC):
                    case nameof(EnabledFaultTypes.IsEnabledN):
                    case nameof(EnabledFaultTypes.IsEnabledAB):
                    case nameof(EnabledFaultTypes.IsEnabledBC):
                    case nameof(EnabledFaultTypes.IsEnabledCA):
                    case nameof(EnabledFaultTypes.IsEnabledABC):
                        EnabledRows?.Refresh();
                        break;
                }
            }
        }

        /// <summary>
        /// Hides the item when there is no view model or the item is not a per-fault-type result.
        /// Otherwise, visibility follows IsFaultTypeEnabled for the row's FaultType.
        /// </summary>
        private bool FilterVisibleRows(object obj)
        {
            EZIVM vm = (DataContext as EZIVM);
            if (vm != null)
            {
                EZITSIResultsPerFaultTypeModel row = obj as EZITSIResultsPerFaultTypeModel;
                if (row != null)
                {
                    return vm.ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(row.FaultType);
                }
            }
            return false;
        }

        #region Property Support

        /// <summary>
        /// Skips the store and the notification when the values are equal. Otherwise it stores the
        /// value, runs onChanged, then raises PropertyChanged.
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
        /// Implements INotifyPropertyChanged, which lets the XAML bindings on EnabledRows and both
        /// headers update.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name only when called from a setter; the handlers above
        /// pass names explicitly.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion Property Support
    }
}
