/*
 * Holds the settings for every line-diff test, one model per test and per local/remote side, and
 * turns them into a saved string and back. Save writes JSON of the whole object, zipped and
 * encoded, behind a "RTMSLD_NP:1:" header. Load reads that format, copies each loaded model into
 * the existing instances, then refreshes the given LineDiffResultData's result rows from the
 * loaded settings.
 */
using System;
using Newtonsoft.Json;
using RtmsApp.Common;
using RtmsApp.LineDiff.AlphaPlaneSearch;
using RtmsApp.LineDiff.AlphaPlaneShot;
using RtmsApp.LineDiff.Pickup;
using RtmsApp.LineDiff.Settings;
using RtmsApp.LineDiff.Shot;
using RtmsApp.LineDiff.Slope;
using RtmsApp.LineDiff.Stabilization;
using RtmsApp.LineDiff.Timing;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff
{
    public	class	LineDiffNPData
	{
		public SettingsModel					LineDiffSettings			{ get; set; } = new SettingsModel();
		public StabilizationSettingsModel		StabSettings				{ get; set; } = new StabilizationSettingsModel();
		public TimingSettingsModel				TimSettings_Local			{ get; set; } = new TimingSettingsModel(true);
		public TimingSettingsModel				TimSettings_Remote			{ get; set; } = new TimingSettingsModel(false);
		public PickupSettingsModel				PkpSettings_Local			{ get; set; } = new PickupSettingsModel(true);
		public PickupSettingsModel				PkpSettings_Remote			{ get; set; } = new PickupSettingsModel(false);
		public SlopeSettingsModel				SlopeSettings				{ get; set; } = new SlopeSettingsModel();
		public ShotSettingsModel				ShotSettings				{ get; set; } = new ShotSettingsModel();
		public AlphaPlaneSearchSettingsModel	AlphaPlaneSearchSettings	{ get; set; } = new AlphaPlaneSearchSettingsModel();
		public AlphaPlaneShotSettingsModel		AlphaPlaneShotSettings		{ get; set; } = new AlphaPlaneShotSettingsModel();

		/// <summary>
		/// Calls SetDefaultTestName on each of the nine test settings models; the general
		/// LineDiffSettings is not included.
		/// </summary>
		public void SetDefaultTestNames()
		{
			StabSettings.SetDefaultTestName();
			TimSettings_Local.SetDefaultTestName();
			TimSettings_Remote.SetDefaultTestName();
			PkpSettings_Local.SetDefaultTestName();
			PkpSettings_Remote.SetDefaultTestName();
			SlopeSettings.SetDefaultTestName();
			ShotSettings.SetDefaultTestName();
			AlphaPlaneSearchSettings.SetDefaultTestName();
			AlphaPlaneShotSettings.SetDefaultTestName();
		}

		public string Save(LineDiffResultData Res)
		{
			string sResult = JsonConvert.SerializeObject(this);
			// The header carries the format version that Load checks before decoding.
			sResult = "RTMSLD_NP:1:" + SavedDataHelpers.ZipAndEncode(sResult);

			return sResult;
		}

		public void Load(string SavedData, LineDiffResultData Res)
		{
			// Blank input returns before the result rows are refreshed.
			if (string.IsNullOrWhiteSpace(SavedData))
				return;

			SavedData.TrySubstring(out string cVersion, "RTMSLD_NP:", ":", StringComparison.InvariantCulture);

			// Only version "1" is decoded; any other or missing version skips loading but still
			// refreshes the result rows below.
			if (cVersion == "1")
			{
				try
				{
					// Drops the 12-character header, e.g. "RTMSLD_NP:1:abc" leaves "abc" for
					// DecodeAndUnzip.
					SavedData = SavedData.Substring("RTMSLD_NP:1:".Length);
					SavedData = SavedDataHelpers.DecodeAndUnzip(SavedData);

					LineDiffNPData ND = JsonConvert.DeserializeObject<LineDiffNPData>(SavedData);
					// Copying into the current objects keeps their identity rather than replacing
					// them; if a step throws, models copied before it keep the new values and the
					// rest keep the old ones.
					LineDiffSettings.Copy(ND.LineDiffSettings);
					StabSettings.Copy(ND.StabSettings);
					TimSettings_Local.Copy(ND.TimSettings_Local);
					TimSettings_Remote.Copy(ND.TimSettings_Remote);
					PkpSettings_Local.Copy(ND.PkpSettings_Local);
					PkpSettings_Remote.Copy(ND.PkpSettings_Remote);
					SlopeSettings.Copy(ND.SlopeSettings);
					ShotSettings.Copy(ND.ShotSettings);
					AlphaPlaneSearchSettings.Copy(ND.AlphaPlaneSearchSettings);
					AlphaPlaneShotSettings.Copy(ND.AlphaPlaneShotSettings);
				}
				catch (Exception e)
				{
					// Failures are only written to the console; the caller is not told.
					Console.WriteLine("Error on np load: " + e.Message);
				}
			}

			// Force an update of the result row list since the number of
			// trials is not part of the results and can change on Load
			Res.StabResults.UpdateFromSettings(StabSettings);
			Res.SlopeResults.UpdateFromSettings(SlopeSettings);
			Res.ShotResults.UpdateFromSettings(ShotSettings);
			Res.AlphaPlaneSearchResults.UpdateFromSettings(AlphaPlaneSearchSettings);
			Res.AlphaPlaneShotResults.UpdateFromSettings(AlphaPlaneShotSettings);
		}
	}
}
