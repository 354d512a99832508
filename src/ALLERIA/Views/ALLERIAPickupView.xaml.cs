/*
 * Filters the pickup results table down to the enabled fault types. The data context handler
 * detaches from the previous view model, attaches to the new one's enabled set, and puts a filter
 * on the default view of its pickup results. Changes to the enabled set then refresh that view.
 */
using RtmsApp.ALLERIA.Models.Pickup;
using RtmsApp.ALLERIA.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RtmsApp.ALLERIA.Views
{
    /// <summary>
    /// Interaction logic for ALLERIAPickupView.xaml
    /// </summary>
    public partial class ALLERIAPickupView : UserControl
    {
        /// <summary>
        /// The default view of the results the table shows; it holds only enabled fault types.
        /// </summary>
        private ICollectionView _enabledRows;

        public ALLERIAPickupView()
        {
            InitializeComponent();
            DataContextChanged += ALLERIAPickupView_DataContextChanged;
        }

        private void ALLERIAPickupView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is EZIVM oldVM)
                oldVM.ALLERIASettings.EnabledFaultTypes.PropertyChanged -= EnabledFaultTypes_PropertyChanged;

            if (e.NewValue is EZIVM newVM)
            {
                newVM.ALLERIASettings.EnabledFaultTypes.PropertyChanged += EnabledFaultTypes_PropertyChanged;
                // This view object is the one the grid uses for the collection, so filtering here
                // hides the rows there.
                _enabledRows = CollectionViewSource.GetDefaultView(newVM.PkpResults.FaultTypeResults);
                // A row is shown only if it is a pickup result whose fault type is enabled at the
                // time of the refresh. The captured view model keeps the check tied to the current
                // context.
                _enabledRows.Filter = row => row is ALLERIAPickupResultsPerFaultTypeModel ftRow && newVM.ALLERIASettings.EnabledFaultTypes.IsFaultTypeEnabled(ftRow.FaultType);
            }
        }

        /// <summary>
        /// The filter is re-run only on a refresh, which happens here after each change to the
        /// enabled set. Before any view model is set, the refresh is skipped.
        /// </summary>
        private void EnabledFaultTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
            => App.DispatchInvoke(() => _enabledRows?.Refresh());
    }
}
