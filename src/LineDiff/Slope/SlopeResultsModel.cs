using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.ObjectModel;

namespace RtmsApp.LineDiff.Slope
{
    /// <summary>
    /// Wrapper of all results to the slope settings. Holds one row per fault type
    /// for each row of the slope settings
    /// </summary>
    public class SlopeResultsModel
    {
        /// <summary>
        /// Wrapper of all results to the slope settings. Holds one row per fault type
        /// for each row of the slope settings
        /// </summary>
        public ObservableCollection<SlopeRowResultsModel> Rows { get; } = new ObservableCollection<SlopeRowResultsModel>();

        /// <summary>
        /// Reset all results to their init state
        /// </summary>
        public void Init()
        {
            Rows.Clear();
        }

        /// <summary>
        /// Copy one result model to another
        /// </summary>
        /// <param name="Src"></param>
        public void Copy(SlopeResultsModel Src)
        {
            // The target is resized to the source count first, so the index loop below stays in
            // range for both lists. Existing rows are reused and overwritten, not replaced.
            Rows.ResizeList(Src.Rows.Count, () => new SlopeRowResultsModel());
            for (int i = 0; i < Rows.Count; i++)
            {
                Rows[i].Copy(Src.Rows[i]);
            }
        }

        /// <summary>
        /// Rebuild the results so that every slope setting row has its fault type rows
        /// </summary>
        /// <param name="Set"></param>
        public void UpdateFromSettings(SlopeSettingsModel Set)
        {
            // Old results are dropped entirely, so rows for removed settings do not survive the
            // rebuild.
            Rows.Clear();
            for (int i = 0; i < Set.Rows.Count; i++)
            {
                AddFTRowForSetting(Set.Rows[i]);
            }
        }

        /// <summary>
        /// Add new fault types to results for the specified setting
        /// </summary>
        /// <param name="SettingRow"></param>
        public void AddFTRowForSetting(SlopeRowSettingsModel SettingRow)
        {
            // Adds one row for every value of FaultTypes, in enum order. Calling it twice for the
            // same setting adds a second set of rows with the same guid.
            foreach (FaultTypes FT in Enum.GetValues(typeof(FaultTypes)))
                Rows.Add(new SlopeRowResultsModel
                {
                    SettingsGuid = SettingRow.Guid,
                    FaultType = FT
                });
        }

        /// <summary>
        /// Remove all fault types to results for the specified setting
        /// </summary>
        /// <param name="SettingRow"></param>
        public void RemoveRowsForSetting(SlopeRowSettingsModel SettingRow)
        {
            // Walks backwards so that RemoveAt does not shift the rows still to be checked; a
            // forward loop would skip the row after each removal. Every row whose SettingsGuid
            // matches goes, whatever its fault type.
            for (int i = Rows.Count - 1; i >= 0; i--)
                if (Rows[i].SettingsGuid == SettingRow.Guid)
                    Rows.RemoveAt(i);
        }
    }    
}
