using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.ObjectModel;

namespace RtmsApp.LineDiff.Shot
{
    /// <summary>
    /// Wrapper of all results to the shot settings. Holds one row per fault type
    /// for each row of the shot settings
    /// </summary>
    public class ShotResultsModel
    {
        public ObservableCollection<ShotRowResultsModel> Rows { get; } = new ObservableCollection<ShotRowResultsModel>();

        /// <summary>
        /// Reset all results to their init state
        /// </summary>
        public void Init()
        {
            Rows.Clear();
        }

        /// <summary>
        /// Copy one result model to another; existing rows are reused and overwritten.
        /// </summary>
        public void Copy(ShotResultsModel Src)
        {
            Rows.ResizeList(Src.Rows.Count, () => new ShotRowResultsModel());
            for (int i = 0; i < Rows.Count; i++)
            {
                Rows[i].Copy(Src.Rows[i]);
            }
        }

        /// <summary>
        /// Rebuild the results so that every shot setting row has its fault type rows
        /// </summary>
        public void UpdateFromSettings(ShotSettingsModel Set)
        {
            Rows.Clear();
            for (int i = 0; i < Set.Rows.Count; i++)
            {
                AddFTRowForSetting(Set.Rows[i]);
            }
        }

        /// <summary>
        /// Add one result row for every fault type to the specified setting
        /// </summary>
        public void AddFTRowForSetting(ShotRowSettingsModel SettingRow)
        {
            foreach (FaultTypes FT in Enum.GetValues(typeof(FaultTypes)))
                Rows.Add(new ShotRowResultsModel
                {
                    SettingsGuid = SettingRow.Guid,
                    FaultType = FT
                });
        }

        /// <summary>
        /// Remove all fault type results of the specified setting
        /// </summary>
        public void RemoveRowsForSetting(ShotRowSettingsModel SettingRow)
        {
            // Backwards, so RemoveAt does not shift the rows still to be checked.
            for (int i = Rows.Count - 1; i >= 0; i--)
                if (Rows[i].SettingsGuid == SettingRow.Guid)
                    Rows.RemoveAt(i);
        }
    }
}
