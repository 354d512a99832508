/*
 * Holds the overcurrent relay test setup, turns a named curve into plot points, and saves or
 * restores settings and results as tagged text. ALLERIASettingsModel keeps the nameplate format,
 * curve name and related values consistent as the user edits them. ALLERIACurvePointDataModel asks
 * the driver for raw curve points only when the curve inputs change, then reshapes them with the
 * instantaneous pickup and delay. EZINPDataModel and ALLERIAResultDataModel store JSON as a prefix
 * plus zipped, encoded text. Loading settings also refreshes the result columns, so a settings
 * load needs the matching result model passed in.
 */
using System.Collections.ObjectModel;
using System.Windows;
using RtmsApp.Driver;
using RtmsApp.Settings;
using RtmsApp.ALLERIA.Types;
using RtmsApp.ALLERIA.Models.Pickup;
using RtmsApp.ALLERIA.Models.Timing;
using RtmsApp.ALLERIA.Models.Inst;
using RtmsApp.ALLERIA.Models.TSI;
using RtmsApp.Common;
using RtmsApp.Tools;
using Newtonsoft.Json;
using System;

namespace RtmsApp.ALLERIA.Models
{
    /// <summary>
    /// Each property raises change notifications through SetProperty. NameplateFormat and CurveName
    /// also pass a handler that keeps the two in step.
    /// </summary>
    public class ALLERIASettingsModel : ObservableObject
    {
        public float Pickup { get => _Pickup; set => SetProperty(ref _Pickup, value); }
        private float _Pickup = 5;

        public ElectricalUnits IUnits { get => _IUnits; set => SetProperty(ref _IUnits, value); }
        private ElectricalUnits _IUnits = ElectricalUnits.Base;

        public float TimeDial { get => _TimeDial; set => SetProperty(ref _TimeDial, value); }
        private float _TimeDial = 1;

        public float Inst { get => _Inst; set => SetProperty(ref _Inst, value); }
        private float _Inst;

        public float InstDelaySeconds { get => _InstDelaySeconds; set => SetProperty(ref _InstDelaySeconds, value); }
        private float _InstDelaySeconds = 0.1f;

        public TimeUnits TimeUnits { get => _TimeUnits; set => SetProperty(ref _TimeUnits, value); }
        private TimeUnits _TimeUnits;

        public NameplateFormats NameplateFormat
        {
            get { return _NameplateFormat; }
            set
            {
                // Passes User_OnChangedNameplateFormat to SetProperty, which can rewrite CurveName
                // and EMTSIType.
                SetProperty(ref _NameplateFormat, value, nameof(NameplateFormat), User_OnChangedNameplateFormat);
            }
        }
        private NameplateFormats _NameplateFormat = NameplateFormats.ANSI;

        public EZIEMRelayTypes RelayType { get => _RelayType; set => SetProperty(ref _RelayType, value); }
        private EZIEMRelayTypes _RelayType;

        public EMTSITypes EMTSIType { get => _EMTSIType; set => SetProperty(ref _EMTSIType, value); }
        private EMTSITypes _EMTSIType;

        public float ResetSeconds { get => _ResetSeconds; set => SetProperty(ref _ResetSeconds, value); }
        private float _ResetSeconds = 3.0f;

        public string CurveName
        {
            get
            {
                return _CurveName;
            }
            set
            {
                // Passes User_OnChangedCurveName to SetProperty, which can rewrite
                // NameplateFormat. Those two handlers feed each other but stop after one round
                // trip (see User_OnChangedCurveName).
                SetProperty(ref _CurveName, value, nameof(CurveName), User_OnChangedCurveName);
            }
        }
        /// <summary>
        /// Curve names have four '|'-separated parts, which UpdateCurvePoints passes to the driver.
        /// Any other part count yields no points.
        /// </summary>
        private string _CurveName = "Overcurrent|ANSI|All|Inverse";

        public EnabledFaultTypes EnabledFaultTypes
        {
            get { return _EnabledFaultTypes; }
            set
            {
                SetProperty(ref _EnabledFaultTypes, value);
            }
        }
        private EnabledFaultTypes _EnabledFaultTypes = new EnabledFaultTypes();

        public bool IsPlotVsMultiple { get => _IsPlotVsMultiple; set => SetProperty(ref _IsPlotVsMultiple, value); }
        private bool _IsPlotVsMultiple = true;

        public bool UsePhaseComp { get => _UsePhaseComp; set => SetProperty(ref _UsePhaseComp, value); }
        private bool _UsePhaseComp;

        /// <summary>
        /// A new EnabledFaultTypes starts with AB, BC, CA, ABC and N turned off. A later Copy or
        /// load replaces these flags.
        /// </summary>
        public ALLERIASettingsModel()
        {
            EnabledFaultTypes.IsEnabledAB = false;
            EnabledFaultTypes.IsEnabledBC = false;
            EnabledFaultTypes.IsEnabledCA = false;
            EnabledFaultTypes.IsEnabledABC = false;
            EnabledFaultTypes.IsEnabledN = false;
        }

        /// <summary>
        /// Moves the curve to a default of the chosen standard whenever the current name belongs to
        /// the other standard. Choosing IEC also forces EMTSIType to NoTSI each time.
        /// </summary>
        private void User_OnChangedNameplateFormat()
        {
            if (NameplateFormat == NameplateFormats.IEC)
            {
                if (CurveName.Contains("ANSI"))
                {
                    CurveName = "Overcurrent|IEC|All|IEC Curve A Standard Inverse";
                }
                EMTSIType = EMTSITypes.NoTSI;
            }
            else
            {
                if (CurveName.Contains("IEC"))
                {
                    CurveName = "Overcurrent|ANSI|All|Inverse";
                }
            }
        }

        /// <summary>
        /// The handlers settle. Setting CurveName to "Overcurrent|IEC|All|IEC Curve A Standard
        /// Inverse" sets NameplateFormat to IEC. The nameplate handler then finds no "ANSI" in the
        /// name and leaves it alone. Going back to an ANSI name sets ANSI, and that handler finds
        /// no "IEC".
        /// </summary>
        private void User_OnChangedCurveName()
        {
            if (CurveName.Contains("ANSI"))
            {
                NameplateFormat = NameplateFormats.ANSI;
            }
            else if (CurveName.Contains("IEC"))
            {
                NameplateFormat = NameplateFormats.IEC;
            }
        }

        /// <summary>
        /// NameplateFormat is copied before EMTSIType and CurveName, so any change its handler
        /// makes is then overwritten with the source values. Reversing that order could leave a
        /// curve or TSI type that differs from src.
        /// </summary>
        public void Copy(ALLERIASettingsModel src)
        {
            this.Pickup = src.Pickup;
            this.IUnits = src.IUnits;
            this.TimeDial = src.TimeDial;
            this.Inst = src.Inst;
            this.InstDelaySeconds = src.InstDelaySeconds;
            this.TimeUnits = src.TimeUnits;
            this.NameplateFormat = src.NameplateFormat;
            this.RelayType = src.RelayType;
            this.EMTSIType = src.EMTSIType;
            this.ResetSeconds = src.ResetSeconds;
            this.CurveName = src.CurveName;
            // Copies into the existing EnabledFaultTypes instance instead of replacing it, so
            // anything holding that object keeps seeing current flags.
            this.EnabledFaultTypes.Copy(src.EnabledFaultTypes);
            this.IsPlotVsMultiple = src.IsPlotVsMultiple;
            this.UsePhaseComp = src.UsePhaseComp;
        }
    }

    /// <summary>
    /// Caches the settings from the previous call, so repeated updates only redo the work that the
    /// changed inputs need.
    /// </summary>
    public class ALLERIACurvePointDataModel
    {
        // Cached state for comparison
        private IDriver _lastDriver = null;
        /// <summary>
        /// These start null or zero. On the first call the null curve name differs from any
        /// non-null CurveName, so the raw curve is loaded.
        /// </summary>
        private string _lastCurveName = null;
        private float _lastTimeDial;
        private float _lastPickup;
        private float _lastInst;
        private float _lastInstDelay;
        private EZIEMRelayTypes _lastRelayType;

        public ObservableCollection<System.Windows.Point> CurvePoints { get; } = new ObservableCollection<System.Windows.Point>();
        public ObservableCollection<System.Windows.Point> RawCurvePoints { get; } = new ObservableCollection<System.Windows.Point>();

        /// <summary>
        /// The driver, curve name and time dial change the raw curve shape, so any of them changing
        /// needs a new driver load.
        /// </summary>
        private bool IsCurveDirty(ALLERIASettingsModel set, IDriver driver)
        {
            return driver != _lastDriver ||
                  !string.Equals(_lastCurveName, set.CurveName) ||
                  _lastTimeDial != set.TimeDial;
        }

        /// <summary>
        /// Pickup, Inst, delay and relay type only change how the instantaneous step is laid over
        /// the cached raw curve.
        /// </summary>
        private bool IsInstDirty(ALLERIASettingsModel set, IDriver driver)
        {
            return driver != _lastDriver ||
                  _lastPickup != set.Pickup ||
                  _lastInst != set.Inst ||
                  _lastInstDelay != set.InstDelaySeconds ||
                  _lastRelayType != set.RelayType;
        }

        private void UpdateLast(ALLERIASettingsModel set, IDriver driver)
        {
            _lastDriver = driver;
            _lastCurveName = set.CurveName;
            _lastTimeDial = set.TimeDial;
            _lastPickup = set.Pickup;
            _lastInst = set.Inst;
            _lastInstDelay = set.InstDelaySeconds;
            _lastRelayType = set.RelayType;
        }

        /// <summary>
        /// A curve change takes precedence, because a full reload already reapplies the
        /// instantaneous shaping. The cache is updated even when nothing was dirty.
        /// </summary>
        public void UpdateCurvePoints(ALLERIASettingsModel set, IDriver Driver)
        {
            bool curveDirty = IsCurveDirty(set, Driver);
            bool instDirty = IsInstDirty(set, Driver);

            if (curveDirty)
            {
                // Calls the static overload, passing this instance's collections.
                UpdateCurvePoints(set, Driver, RawCurvePoints, CurvePoints);
            }
            else if (instDirty)
            {
                UpdateCurvePointsWithInst(set, RawCurvePoints, CurvePoints);
            }

            UpdateLast(set, Driver);
        }

        /// <summary>
        /// Both collections are cleared and refilled in place, so bound views see the change
        /// through collection events.
        /// </summary>
        public static void UpdateCurvePoints(ALLERIASettingsModel set, IDriver Driver, ObservableCollection<System.Windows.Point> RawCurvePoints, ObservableCollection<System.Windows.Point> CurvePoints)
        {
            string[] names = set.CurveName.Split(new char[] { '|' });
            if (names.Length == 4)
            {
                RawCurvePoints.Clear();
                // The driver reports each raw point through the callback. The shaping step below
                // treats the first point as the low-multiple end and the last as the high end.
                Driver.ALLERIA_LoadCurveData(names[0], names[1], names[2], names[3], set.TimeDial, 1.0f, (double x, double y) =>
                {
                    RawCurvePoints.Add(new System.Windows.Point() { X = x, Y = y });
                });
                UpdateCurvePointsWithInst(set, RawCurvePoints, CurvePoints);
            }
            else
            {
                RawCurvePoints.Clear();
                CurvePoints.Clear();
            }
        }

        /// <summary>
        /// Copies RawCurvePoints into CurvePoints and cuts in the instantaneous step. The result is
        /// the time curve up to Inst/Pickup multiples, then a drop to the Inst delay, then back
        /// onto the time curve once it falls below that delay.
        /// </summary>
        public static void UpdateCurvePointsWithInst(ALLERIASettingsModel set, ObservableCollection<System.Windows.Point> RawCurvePoints, ObservableCollection<System.Windows.Point> CurvePoints)
        {
            CurvePoints.Clear();
            if (RawCurvePoints.Count == 0)
            {
                return;
            }

            // TCC+Inst

            if (set.RelayType == EZIEMRelayTypes.EM)
            {
                // EM = TCC only, no Inst curve
                foreach (var pt in RawCurvePoints)
                {
                    CurvePoints.Add(new Point(pt.X, pt.Y));
                }

                return;
            }


            // Only the endpoints are compared, so the curve is taken to run from the first to the
            // last point.
            Point minPoint = RawCurvePoints[0];
            Point maxPoint = RawCurvePoints[RawCurvePoints.Count - 1];

            // A curve whose time rises from its first to its last point is copied unchanged, with
            // no instantaneous step.
            if (minPoint.Y < maxPoint.Y)
            {
                foreach (var pt in RawCurvePoints)
                {
                    CurvePoints.Add(new Point(pt.X, pt.Y));
                }
                return;
            }

            // Example: Inst 15 and Pickup 5 give 3 multiples. If either is zero or negative the
            // value is NaN. Every `p.X > NaN` test below is then false, so all points are copied
            // unchanged.
            double instTime_Mult = (set.Inst > 0 && set.Pickup > 0) ? set.Inst / set.Pickup : double.NaN;
            double instTime_Sec = set.InstDelaySeconds;


            // If the curve's highest time is already under the delay, the instantaneous step could
            // never cut it, so the raw points are used as they are.
            if (minPoint.Y < instTime_Sec)
            {
                foreach (var pt in RawCurvePoints)
                {
                    CurvePoints.Add(new System.Windows.Point(pt.X, pt.Y));
                }
            }
            else
            {
                // instDone is set once the step at the Inst multiple has been placed. tccDone is
                // set once the output has rejoined the time curve below the delay.
                Point p;
                bool instDone = false;
                bool tccDone = false;

                // Example with points (1,10),(2,5),(5,2),(10,1),(20,0.5), 3 multiples and a 1.5 s
                // delay. The first two points are copied. At (5,2) the code adds (3, Y read off
                // the segment) and then (3,1.5). At (10,1) it adds the crossing of 1.5 and that
                // point. Finally it adds (20,0.5).
                for (int i = 0; i < RawCurvePoints.Count; i++)
                {
                    p = RawCurvePoints[i];
                    if (p.X > instTime_Mult)
                    {
                        if (!instDone) // haven't inserted the INST delay time point yet
                        {
                            // The curve begins past the Inst multiple with a zero delay: its first
                            // point is used and the rest are copied.
                            if (i == 0 && instTime_Sec <= 0) // time dial pickup and inst time = 0 //  include all points
                            {
                                CurvePoints.Add(new System.Windows.Point(p.X, p.Y));
                                instDone = true;
                                tccDone = true;
                            }
                            else if (i == 0 && instTime_Sec > 0) // time dial pickup and inst time > 0 
                            {
                                // A delay above the curve's final time gives a start point at the
                                // delay, then waits to rejoin the curve. Otherwise the output is a
                                // flat line at the delay out to the last X, and the method stops.
                                if (instTime_Sec > maxPoint.Y)
                                {
                                    CurvePoints.Add(new Point(instTime_Mult, instTime_Sec));
                                    instDone = true;
                                }
                                else
                                {
                                    CurvePoints.Add(new System.Windows.Point(instTime_Mult, instTime_Sec));
                                    CurvePoints.Add(new System.Windows.Point(maxPoint.X, instTime_Sec));
                                    instDone = true;
                                    return;
                                }
                            }
                            else if (i > 0)
                            {
                                Point p_m1 = RawCurvePoints[i - 1];
                                // Finds the time on the segment between the previous and the
                                // current point at exactly the Inst multiple, so the vertical drop
                                // starts on the curve.
                                double YAtInst_Mult = MathExtensions.InterpolateYFromLine(p_m1, p, instTime_Mult, MathExtensions.InterpolateKnownEqualMode.ReturnMin);

                                CurvePoints.Add(new Point(instTime_Mult, YAtInst_Mult));

                                // With a zero delay the drop goes to time 0 and the curve ends
                                // there.
                                if (instTime_Sec <= 0) // time dial pickup and inst time = 0 //  include all points
                                {
                                    CurvePoints.Add(new System.Windows.Point(instTime_Mult, 0));
                                    instDone = true;
                                    return;
                                }
                                else if (instTime_Sec <= maxPoint.Y)
                                {
                                    CurvePoints.Add(new System.Windows.Point(instTime_Mult, instTime_Sec));
                                    CurvePoints.Add(new System.Windows.Point(maxPoint.X, instTime_Sec));
                                    instDone = true;
                                    return;
                                }
                                else if (instTime_Sec < p_m1.Y)
                                {
                                    CurvePoints.Add(new System.Windows.Point(instTime_Mult, instTime_Sec));
                                    instDone = true;
                                }
                                else
                                {
                                    // The delay is at or above the previous point's time, so the
                                    // drop ends at the current curve point.
                                    CurvePoints.Add(new System.Windows.Point(p.X, p.Y));
                                    instDone = true;
                                }
                            }
                        }
                        else if (!tccDone) // back on the TCC curve once it drops below the INST delay time
                        {
                            Point p_m1 = RawCurvePoints[i - 1];
                            if (instTime_Sec > p_m1.Y)
                            {
                                CurvePoints.Add(new System.Windows.Point(p.X, p.Y));
                                tccDone = true;
                            }
                            else if (p.Y < instTime_Sec)
                            {
                                // Finds the X where this segment crosses the delay, so the flat
                                // line ends exactly on the curve.
                                double XAtInst_Sec = MathExtensions.InterpolateXFromLine(p_m1, p, instTime_Sec, MathExtensions.InterpolateKnownEqualMode.ReturnMax);
                                CurvePoints.Add(new System.Windows.Point(XAtInst_Sec, instTime_Sec));
                                CurvePoints.Add(new System.Windows.Point(p.X, p.Y));
                                tccDone = true;
                            }
                        }
                        else
                        {
                            CurvePoints.Add(new System.Windows.Point(p.X, p.Y));
                        }
                    }
                    else
                    {
                        CurvePoints.Add(new System.Windows.Point(p.X, p.Y));
                    }
                }
            }
        }


        /// <summary>
        /// Reports true only when there are at least two raw points and the first and last are
        /// equal in both X and Y.
        /// </summary>
        public bool IsDefiniteTimeCurve()
        {
            bool ret = false;

            if (RawCurvePoints.Count > 1)
            {
                Point minPoint = RawCurvePoints[0];
                Point maxPoint = RawCurvePoints[RawCurvePoints.Count - 1];

                ret = (minPoint.X == maxPoint.X) && (minPoint.Y == maxPoint.Y);
            }

            return ret;
        }
    }


    /// <summary>
    /// Bundles the general, pickup, timing, instantaneous and TSI settings, which are saved and
    /// loaded as one unit.
    /// </summary>
    public class EZINPDataModel : ObservableObject
    {
        public ALLERIASettingsModel ALLERIASettings
        {
            get;
            set;
        } = new ALLERIASettingsModel();

        public ALLERIAPickupSettingsModel PickupSettings
        {
            get;
            set;
        } = new ALLERIAPickupSettingsModel();


        public ALLERIATimingSettingsModel TimingSettings { 
            get; 
            set; 
        } = new ALLERIATimingSettingsModel();

        public ALLERIAInstSettingsModel InstSettings
        {
            get;
            set;
        } = new ALLERIAInstSettingsModel();


        public EZITSISettingsModel TSISettings
        {
            get;
            set;
        } = new EZITSISettingsModel();


        /// <summary>
        /// Produces "RTMSEZI_NP:1:" followed by the zipped, encoded JSON of this whole object. Load
        /// reads the number between the colons as the format version.
        /// </summary>
        public string Save()
        {
            string dataString = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            dataString = "RTMSEZI_NP:1:" + SavedDataHelpers.ZipAndEncode(dataString);
            return dataString;
        }

        /// <summary>
        /// Res receives column updates from the settings after loading, so it must not be null
        /// whenever SavedData is not blank.
        /// </summary>
        public void Load(string SavedData, ALLERIAResultDataModel Res)
        {
            if (string.IsNullOrWhiteSpace(SavedData))
            {
                // Leave the current test results and test settings alone
                return;
            }

            string version;
            // Reads the text between "RTMSEZI_NP:" and the next ":" as the version. Only "1" is
            // decoded, and other text leaves the settings untouched.
            if (StringExtensions.TrySubstring(SavedData, out version, "RTMSEZI_NP:", ":", StringComparison.InvariantCulture))
            {
                if (version == "1")
                {
                    try
                    {
                        SavedData = SavedData.Substring("RTMSEZI_NP:1:".Length);
                        SavedData = SavedDataHelpers.DecodeAndUnzip(SavedData);

                        var tmp = JsonConvert.DeserializeObject<EZINPDataModel>(SavedData);

                        // Copies into the existing sub-models rather than replacing them, so
                        // references held elsewhere stay valid.
                        this.ALLERIASettings.Copy(tmp.ALLERIASettings);

                        this.PickupSettings.Copy(tmp.PickupSettings);
                        this.TimingSettings.Copy(tmp.TimingSettings);
                        this.InstSettings.Copy(tmp.InstSettings);
                        this.TSISettings.Copy(tmp.TSISettings);
                    }
                    catch (Exception ex)
                    {
                        // A decode, unzip or JSON failure is only written to the console.
                        // Sub-models copied before the failure keep their new values.
                        Console.WriteLine("Error on np load: " + ex.Message);
                    }
                }
            }

            // Update the results columns to match the new test settings parameters
            Res.PickupResults.UpdateFromSettings(this.PickupSettings);
            // This runs even when the prefix or version did not match or decoding failed. The
            // results are rebuilt from whatever settings are current.
            Res.TimingResults.UpdateFromSettings(this.TimingSettings);
            Res.InstResults.UpdateFromSettings(this.InstSettings);
            Res.TSIResults.UpdateFromSettings(this.TSISettings);
        }

        /// <summary>
        /// Forwards to each sub-model, which chooses its own default name.
        /// </summary>
        public void SetDefaultTestNames()
        {
            PickupSettings.SetDefaultTestName();
            TimingSettings.SetDefaultTestName();
            InstSettings.SetDefaultTestName();
            TSISettings.SetDefaultTestName();
        }
    }

    /// <summary>
    /// Groups the four result sets, which are saved and loaded together.
    /// </summary>
    public class ALLERIAResultDataModel : ObservableObject
    {
        public ALLERIAResultDataModel() : this(false)
        {
        }

        /// <summary>
        /// The flag is passed to the pickup, instantaneous and TSI results. The timing results are
        /// created without it.
        /// </summary>
        public ALLERIAResultDataModel(bool CreateResultRows)
        {
            PickupResults = new ALLERIAPickupResultsModel(CreateResultRows);
            TimingResults = new ALLERIATimingResultsModel();
            InstResults = new ALLERIAInstResultsModel(CreateResultRows);
            TSIResults = new EZITSIResultsModel(CreateResultRows);
        }

        public void Init()
        {
            PickupResults.Init();
            TimingResults.Init();
            InstResults.Init();
            TSIResults.Init();
        }

        public ALLERIAPickupResultsModel PickupResults { get; set; }

        public ALLERIATimingResultsModel TimingResults { get; set; }


        public ALLERIAInstResultsModel InstResults { get; set; }

        public EZITSIResultsModel TSIResults { get; set; }

        /// <summary>
        /// Uses the same layout as the settings save, with "RTMSEZI_RES:1:" as the prefix.
        /// </summary>
        public string Save()
        {
            string dataString = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            dataString = "RTMSEZI_RES:1:" + SavedDataHelpers.ZipAndEncode(dataString);
            return dataString;
        }

        /// <summary>
        /// Unlike the settings load, this changes nothing else afterwards. Blank text, another
        /// prefix or an unknown version leaves the results as they are.
        /// </summary>
        public void Load(string SavedData, EZINPDataModel NP)
        {
            if (string.IsNullOrWhiteSpace(SavedData))
            {
                // Leave the current test results and test settings alone
                return;
            }

            string version;
            if (StringExtensions.TrySubstring(SavedData, out version, "RTMSEZI_RES:", ":", StringComparison.InvariantCulture))
            {
                if (version == "1")
                {
                    try
                    {
                        SavedData = SavedData.Substring("RTMSEZI_RES:1:".Length);
                        SavedData = SavedDataHelpers.DecodeAndUnzip(SavedData);

                        var tmp = JsonConvert.DeserializeObject<ALLERIAResultDataModel>(SavedData);

                        // Copies into the existing result objects, so anything bound to them stays
                        // attached.
                        this.PickupResults.Copy(tmp.PickupResults);
                        this.TimingResults.Copy(tmp.TimingResults);
                        this.InstResults.Copy(tmp.InstResults);
                        this.TSIResults.Copy(tmp.TSIResults);
                    }
                    catch (Exception ex)
                    {
                        // A failure is only logged. Result sets copied before the error keep the
                        // loaded values.
                        Console.WriteLine("Error on res load: " + ex.Message);
                    }
                }
            }
        }
    }
}
