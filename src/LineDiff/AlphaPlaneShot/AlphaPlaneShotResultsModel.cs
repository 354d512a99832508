using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.ObjectModel;

namespace RtmsApp.LineDiff.AlphaPlaneShot {

    /// <summary>
    /// All alpha plane shot results: one row per fault type for each settings row, tied to it by
    /// its Guid.
    /// </summary>
    public class AlphaPlaneShotResultsModel {

        public ObservableCollection<AlphaPlaneShotRowResultsModel> Rows { get; } = new ObservableCollection<AlphaPlaneShotRowResultsModel>();

        public void Init() {
            Rows.Clear();
        }

        public void Copy(AlphaPlaneShotResultsModel Src) {
            Rows.ResizeList(Src.Rows.Count, () => new AlphaPlaneShotRowResultsModel());
            for (int i = 0; i < Rows.Count; i++) {
                Rows[i].Copy(Src.Rows[i]);
            }
        }

        /// <summary>
        /// Rebuilds the rows from the settings; rows of removed settings do not survive.
        /// </summary>
        public void UpdateFromSettings(AlphaPlaneShotSettingsModel Set) {
            Rows.Clear();
            foreach (var row in Set.Rows) {
                AddFTRowForSetting(row);
            }
        }

        public void AddFTRowForSetting(AlphaPlaneShotRowSettingsModel SettingRow) {
            // One row per FaultTypes value, in enum order.
            foreach (FaultTypes ft in Enum.GetValues(typeof(FaultTypes))) {
                Rows.Add(new AlphaPlaneShotRowResultsModel { SettingsGuid = SettingRow.Guid, FaultType = ft });
            }
        }

        public void RemoveRowsForSetting(AlphaPlaneShotRowSettingsModel SettingRow) {
            // Backwards, so RemoveAt does not shift rows still to be checked.
            for (int i = Rows.Count - 1; i >= 0; i--) {
                if (Rows[i].SettingsGuid == SettingRow.Guid)
                    Rows.RemoveAt(i);
            }
        }
    }
}
