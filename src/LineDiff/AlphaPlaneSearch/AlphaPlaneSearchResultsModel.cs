/*
 * Keeps result rows in step with alpha plane search settings: each setting row gets one result row
 * per FaultTypes value, linked by the setting's Guid. UpdateFromSettings rebuilds the whole list,
 * AddFTRowForSetting and RemoveRowsForSetting adjust it for a single setting, and Copy mirrors
 * another instance row by row.
 */
using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace RtmsApp.LineDiff.AlphaPlaneSearch
{
    public class AlphaPlaneSearchResultsModel
    {
        public void Init()
        {
            Rows.Clear();
        }

        public void Copy(AlphaPlaneSearchResultsModel Src)
        {
            // Matching the counts first lets one index walk both lists.
            CollectionHelpers.ResizeList(this.Rows, Src.Rows.Count, () => new AlphaPlaneSearchRowResultsModel());
            for (int i = 0; i < this.Rows.Count; i++)
            {
                this.Rows[i].Copy(Src.Rows[i]);
            }
        }

        public void UpdateFromSettings(AlphaPlaneSearchSettingsModel Set)
        {
            Rows.Clear();
            for (int iRow = 0; iRow < Set.Rows.Count; iRow++)
            {
                AddFTRowForSetting(Set.Rows[iRow]);
            }
        }

        public void AddFTRowForSetting(AlphaPlaneSearchRowSettingsModel SettingRow)
        {
            // With N fault types, three setting rows yield 3N result rows.
            foreach (var value in Enum.GetValues(typeof(FaultTypes)))
            {
                Rows.Add(new AlphaPlaneSearchRowResultsModel { SettingsGuid = SettingRow.Guid, FaultType = (FaultTypes)value });
            }
        }

        public void RemoveRowsForSetting(AlphaPlaneSearchRowSettingsModel SettingRow)
        {
            // Walking backwards means each removal shifts only rows already checked.
            for (int i = Rows.Count - 1; 0 <= i; i--)
            {
                var row = Rows[i];
                if (row.SettingsGuid == SettingRow.Guid)
                {
                    Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Getter-only, so every method changes this same collection in place.
        /// </summary>
        public ObservableCollection<AlphaPlaneSearchRowResultsModel> Rows { get; } = new ObservableCollection<AlphaPlaneSearchRowResultsModel>();
    }
}
