/*
 * Shows phase angles in the user's chosen angle mode while the bound source keeps them in Lag
 * mode. Convert translates from Lag to App.UserPhaseAngleMode and ConvertBack translates the other
 * way. Both go through the static TranslatePhase, which flips the angle between the lag and lead
 * senses and wraps it into the target range.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

using System.Windows.Media.Animation;

namespace RtmsApp.Settings
{
    [ValueConversionAttribute(typeof(float), typeof(float))]
    public class PhaseAngleModeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A string that fails to parse, or a value that is neither a string nor a float,
            // converts as 0.
            float fConvertedPhase = 0;
 
            if (value.GetType() == typeof(string))
                float.TryParse(value.ToString(), out fConvertedPhase);
            else if (value.GetType() == typeof(float))
                fConvertedPhase = (float)value;

            return PhaseAngleModeValueConverter.TranslatePhase(PhaseAngleModeTypes.Lag, App.UserPhaseAngleMode, fConvertedPhase);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            float fConvertedPhase = 0;
 
            if (value.GetType() == typeof(string))
                float.TryParse(value.ToString(), out fConvertedPhase);
            else if (value.GetType() == typeof(float))
                fConvertedPhase = (float)value;

            return PhaseAngleModeValueConverter.TranslatePhase(App.UserPhaseAngleMode, PhaseAngleModeTypes.Lag, fConvertedPhase);
        }
        /// <summary>
        /// Lag and Lead are opposite senses related by 360 − x. Plus_Minus_180 shares Lead's sense
        /// but wraps to [−180, 180], while Lag and Lead wrap to [0, 360). Example: Lag 30 becomes
        /// Lead 330 and Plus_Minus_180 −30; Plus_Minus_180 −30 back to Lag becomes 330, then 360 −
        /// 330 = 30.
        /// </summary>
        static public float TranslatePhase(PhaseAngleModeTypes eFromPhaseAngleMode, PhaseAngleModeTypes eToPhaseAngleMode, float fPhase)
        {
            if (eFromPhaseAngleMode == PhaseAngleModeTypes.Lag)
                switch (eToPhaseAngleMode)
                {
                    case PhaseAngleModeTypes.Lag: break;
                    case PhaseAngleModeTypes.Lead: fPhase = 360 - fPhase; break;
                    case PhaseAngleModeTypes.Plus_Minus_180: fPhase = 360 - fPhase; break;
                }
            else if (eFromPhaseAngleMode == PhaseAngleModeTypes.Lead)
                switch (eToPhaseAngleMode)
                {
                    case PhaseAngleModeTypes.Lead: break; //do nothing
                    case PhaseAngleModeTypes.Plus_Minus_180: break; //do nothing
                    case PhaseAngleModeTypes.Lag: fPhase = 360 - fPhase; break;
                }
            else
            {
                // A negative ±180 angle is first moved into [0, 360) so that the lag flip below
                // gives a positive angle.
                if (eToPhaseAngleMode != PhaseAngleModeTypes.Plus_Minus_180)
                    if (fPhase < 0) fPhase += 360;
                if (eToPhaseAngleMode == PhaseAngleModeTypes.Lag)
                    fPhase = 360 - fPhase;
            }
            if (eToPhaseAngleMode == PhaseAngleModeTypes.Plus_Minus_180)
            {
                // The loops also handle angles several turns out of range: 750 in Lag mode becomes
                // 30.
                while (fPhase > 180)
                    fPhase -= 360;
                while (fPhase < -180)
                    fPhase += 360;
            }
            else
            {
                while (fPhase < 0)
                    fPhase += 360;
                while (fPhase >= 360)
                    fPhase -= 360;
            }
            return fPhase;
        }
    }
}
