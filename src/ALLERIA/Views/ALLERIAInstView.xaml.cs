/*
 * Shows the instantaneous results table with only the enabled fault types. Each time the data
 * context changes, the view moves its listener from the old view model to the new one and filters
 * the results collection's default view. It re-filters whenever the enabled set reports a change.
 */
using RtmsApp.ALLERIA.Models.Inst;
using RtmsApp.ALLERIA.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RtmsApp.ALLERIA.Views
{
    /// <summary>
    /// Interaction logic for ALLERIAInstView.xaml
    /// </summary>
    public partial class ALLERIAInstView : UserControl
    {
        /// <summary>
        /// The default view of the results the table shows; it holds only enabled fault types.
        /// </summary>
        private ICollectionView _enabledRows;

        public ALLERIAInstView()
        {
            InitializeComponent();
            DataContextChanged += ALLERIAInstView_DataContextChanged;
        }

        private void ALLERIAInstView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is EZIVM oldVM)
                oldVM.ALLERIASettings.EnabledFaultTypes.PropertyChanged -= EnabledFaultTypes_PropertyChanged;

            if (e.NewValue is EZIVM newVM)
            {
                newVM.ALLERIASettings.EnabledFaultTypes.PropertyChanged += EnabledFaultTypes_PropertyChanged;
                // The default view is shared by every binding to the same collection, so the
                // filter applies wherever these results are shown through it.
                _enabledRows = CollectionViewSource.GetDefaultView(newVM.InstResults.FaultTypeResults);
                // The filter reads the enabled set each time it runs, so a refresh picks up the
                // current selection. Rows of any other type are hidden.
                _enabledRows.Filter = row => row is ALLERIAInstResultsPerFaultTypeModel ftRow && newVM.ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType);
            }
        }

        /// <summary>
        /// Any property change of the enabled set re-runs the filter over all rows. No refresh
        /// happens before a view model has set the view.
        /// </summary>
        private void EnabledFaultTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
            => App.DispatchInvoke(() => _enabledRows?.Refresh());
    }
}
