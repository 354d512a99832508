/*
 * Holds the results of every line-diff test, one model per test and per local/remote side, with
 * the same save and load scheme as LineDiffNPData under a "RTMSLD_RES:1:" header. The bool
 * constructor decides whether the stabilization, timing and pickup models create their result
 * rows; the slope, shot and alpha-plane models are built without that flag. GetOverallPassFail
 * asks each test's view model for its pass/fail with the matching settings from LineDiffNPData,
 * then merges the nine answers with OverallPassFailConverter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using RtmsApp.Common;
using RtmsApp.LineDiff.AlphaPlaneSearch;
using RtmsApp.LineDiff.AlphaPlaneShot;
using RtmsApp.LineDiff.Pickup;
using RtmsApp.LineDiff.Shot;
using RtmsApp.LineDiff.Slope;
using RtmsApp.LineDiff.Stabilization;
using RtmsApp.LineDiff.Timing;
using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff
{
    public	class	LineDiffResultData
	{
		public StabilizationResultsModel		StabResults					{ get; set; }
		public TimingResultsModel				TimResults_Local			{ get; set; }
		public TimingResultsModel				TimResults_Remote			{ get; set; }
		public PickupResultsModel				PkpResults_Local			{ get; set; }
		public PickupResultsModel				PkpResults_Remote			{ get; set; }
		public SlopeResultsModel				SlopeResults				{ get; set; }
		public ShotResultsModel					ShotResults					{ get; set; }
		public AlphaPlaneSearchResultsModel		AlphaPlaneSearchResults		{ get; set; }
		public AlphaPlaneShotResultsModel		AlphaPlaneShotResults		{ get; set; }

		/// <summary>
		/// Passes false, so an instance made without arguments, such as the one JsonConvert builds
		/// in Load, starts without result rows.
		/// </summary>
		public LineDiffResultData()
			: this(false)
		{ }

		public LineDiffResultData(bool CreateResultRows)
		{
			StabResults = new StabilizationResultsModel(CreateResultRows);
			TimResults_Local = new TimingResultsModel(true, CreateResultRows);
			TimResults_Remote = new TimingResultsModel(false, CreateResultRows);
			PkpResults_Local = new PickupResultsModel(true, CreateResultRows);
			PkpResults_Remote = new PickupResultsModel(false, CreateResultRows);
			SlopeResults = new SlopeResultsModel();
			ShotResults = new ShotResultsModel();
			AlphaPlaneSearchResults = new AlphaPlaneSearchResultsModel();
			AlphaPlaneShotResults = new AlphaPlaneShotResultsModel();
		}

		/// <summary>
		/// Calls Init on each of the nine result models in turn.
		/// </summary>
		public void Init()
		{
			StabResults.Init();
			TimResults_Local.Init();
			TimResults_Remote.Init();
			PkpResults_Local.Init();
			PkpResults_Remote.Init();
			SlopeResults.Init();
			ShotResults.Init();
			AlphaPlaneSearchResults.Init();
			AlphaPlaneShotResults.Init();
		}

		public string Save()
		{
			string sResult = JsonConvert.SerializeObject(this);
			sResult = "RTMSLD_RES:1:" + SavedDataHelpers.ZipAndEncode(sResult);

			return sResult;
		}

		public void Load(string SavedData, LineDiffNPData NP)
		{
			// Blank input leaves the current results unchanged.
			if (string.IsNullOrWhiteSpace(SavedData))
				return;

			SavedData.TrySubstring(out string cVersion, "RTMSLD_RES:", ":", StringComparison.InvariantCulture);

			// Only version "1" is decoded; other versions leave the results as they were.
			if (cVersion == "1")
			{
				try
				{
					// Drops the 13-character header, e.g. "RTMSLD_RES:1:abc" leaves "abc" for
					// DecodeAndUnzip.
					SavedData = SavedData.Substring("RTMSLD_RES:1:".Length);
					SavedData = SavedDataHelpers.DecodeAndUnzip(SavedData);

					LineDiffResultData RD = JsonConvert.DeserializeObject<LineDiffResultData>(SavedData);
					// Copies into the existing result models; a throw partway leaves earlier
					// models loaded and later ones unchanged, and the message only reaches the
					// console.
					StabResults.Copy(RD.StabResults);
					TimResults_Local.Copy(RD.TimResults_Local);
					TimResults_Remote.Copy(RD.TimResults_Remote);
					PkpResults_Local.Copy(RD.PkpResults_Local);
					PkpResults_Remote.Copy(RD.PkpResults_Remote);
					SlopeResults.Copy(RD.SlopeResults);
					ShotResults.Copy(RD.ShotResults);
					AlphaPlaneSearchResults.Copy(RD.AlphaPlaneSearchResults);
					AlphaPlaneShotResults.Copy(RD.AlphaPlaneShotResults);
				}
				catch (Exception e)
				{
					Console.WriteLine("Error on res load: " + e.Message);
				}
			}
		}

		public PassFailTypes GetOverallPassFail(LineDiffNPData NP)
		{
			// Builds an object array in a fixed order (stabilization, timing local and remote,
			// pickup local and remote, slope, shot, alpha-plane search, alpha-plane shot), passes
			// it to the converter's Convert with PassFailTypes as the target type, and casts the
			// combined value back.
			OverallPassFailConverter PFC = new OverallPassFailConverter();
			List<object> lst = new List<object>();

			lst.Add(Stabilization.StabilizationViewModel.GetOverallPassFailType(NP.StabSettings, StabResults));
			lst.Add(Timing.TimingViewModel.GetOverallPassFailType(NP.TimSettings_Local, TimResults_Local));
			lst.Add(Timing.TimingViewModel.GetOverallPassFailType(NP.TimSettings_Remote, TimResults_Remote));
			lst.Add(Pickup.PickupViewModel.GetOverallPassFailType(NP.PkpSettings_Local, PkpResults_Local));
			lst.Add(Pickup.PickupViewModel.GetOverallPassFailType(NP.PkpSettings_Remote, PkpResults_Remote));
			lst.Add(Slope.SlopeViewModel.GetOverallPassFailType(NP.SlopeSettings, SlopeResults));
			lst.Add(Shot.ShotViewModel.GetOverallPassFailType(NP.ShotSettings, ShotResults));
			lst.Add(AlphaPlaneSearch.AlphaPlaneSearchViewModel.GetOverallPassFailType(NP.AlphaPlaneSearchSettings, AlphaPlaneSearchResults));
			lst.Add(AlphaPlaneShot.AlphaPlaneShotViewModel.GetOverallPassFailType(NP.AlphaPlaneShotSettings, AlphaPlaneShotResults));

			return (PassFailTypes)PFC.Convert(lst.ToArray(), typeof(PassFailTypes), null, CultureInfo.CurrentCulture);
		}
	}
}
