/*
 * Declares shared setting enums: trip status, fault type, phase angle mode, pass or fail verdict,
 * electrical and time units, nameplate format and phase sequence.
 */
using System.Collections.Generic;
using System.Collections.Specialized;    //use for hybrid static/dynamic dictionaries
using System.Collections;                //for IEnumerable comparer
using System.Windows.Shell;

namespace RtmsApp.Settings
{
    public enum TripStatusTypes
    {
        NotDefinedOrTested = 0,
        NoTrip = 1,
        Trip = 2,
        TestInProgress = 3
    }

    /// <summary>
    /// Ordered single phases, then phase pairs, then all three phases, then N.
    /// </summary>
    public enum FaultTypes
    {
        FT_A = 0, 
        FT_B = 1, 
        FT_C = 2, 
        FT_AB = 3, 
        FT_BC = 4, 
        FT_CA = 5, 
        FT_ABC = 6, 
        FT_N = 7
    }

    public enum PhaseAngleModeTypes
    {
        /// <summary>
        /// Lead negates angle values, while Plus_Minus_180 leaves conversion to the device.
        /// </summary>
        Lag = 0,         //standard mode
        Lead = 1,        //values are negated
        Plus_Minus_180 = 2   //let the device perform conversion
    }

    /// <summary>
    /// Empty and Incomplete let a verdict stay undecided, beside Pass and Fail.
    /// </summary>
    public enum PassFailTypes
    {
        Fail = 0,
        Pass = 1,
        Empty = 2,
        Incomplete = 3
    }

    /// <summary>
    /// Scale prefixes, a multiple of nominal, and power units share one list. Milli is kept but not
    /// supported for scaling.
    /// </summary>
    public enum ElectricalUnits
    {
        Milli = 0,        //lower base not supported as scaling tool
        Base = 1,
        Kilo = 2,
        xNom = 3,
        VA = 4, 
        kVA = 5,
        MVA = 6,
        W = 7,
        kW = 8,
        MW = 9,
        VAR = 10, 
        kVAR = 11,
        MVAR = 12
    }

    public enum TimeUnits
    {
        Seconds = 0,
        Milliseconds = 1,
        Cycles = 2
    }

    public enum NameplateFormats
    {
        IEC = 0,
        ANSI = 1
    }

    public enum PhaseSequenceTypes
    {
        ABC = 0,
        ACB = 1
    }
}
