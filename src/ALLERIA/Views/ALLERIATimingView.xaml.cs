using RtmsApp.ALLERIA.Models.Timing;
using RtmsApp.ALLERIA.ViewModels;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.ALLERIA.Views
{
    /// <summary>
    /// Interaction logic for ALLERIATimingView.xaml
    /// </summary>
    public partial class ALLERIATimingView : UserControl
    {
        /// <summary>
        /// One timing test point: its setting row and the result row that carries the setting's
        /// Guid.
        /// </summary>
        public class RowData
        {
            public ALLERIATimingSettingsRowModel Setting { get; set; }
            public ALLERIATimingResultsRowModel Result { get; set; }
        }

        /// <summary>
        /// The paired rows shown by the table and the chart, in the order of the setting rows.
        /// </summary>
        public ObservableCollection<RowData> Rows { get; } = new ObservableCollection<RowData>();

        public ALLERIATimingView()
        {
            InitializeComponent();
            DataContextChanged += ALLERIATimingView_DataContextChanged;
        }

        private void ALLERIATimingView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is EZIVM oldVM)
            {
                oldVM.TimSettings.Rows.CollectionChanged -= TimingRows_CollectionChanged;
                oldVM.TimResults.Rows.CollectionChanged -= TimingRows_CollectionChanged;
            }

            if (e.NewValue is EZIVM newVM)
            {
                newVM.TimSettings.Rows.CollectionChanged += TimingRows_CollectionChanged;
                newVM.TimResults.Rows.CollectionChanged += TimingRows_CollectionChanged;
            }

            UpdateRows();
        }

        /// <summary>
        /// Setting rows are added before their result rows and loading reuses row objects with new
        /// Guids, so the pairs are rebuilt on every change of either list.
        /// </summary>
        private void TimingRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            => App.DispatchInvoke(UpdateRows);

        /// <summary>
        /// A setting row whose result row is not there yet is left out until the result row is
        /// added.
        /// </summary>
        private void UpdateRows()
        {
            Rows.Clear();
            if (DataContext is EZIVM vm)
            {
                foreach (var setting in vm.TimSettings.Rows)
                {
                    var result = vm.GetTimResultRowForSetting(setting);
                    if (result != null)
                    {
                        Rows.Add(new RowData { Setting = setting, Result = result });
                    }
                }
            }
        }
    }
}
