using System;

namespace RtmsApp.Settings
{
    public class TimeUnitConverterCalcs
    {
        /// <summary>
        /// Converts through seconds: a millisecond is 1/1000 s and a cycle is 1/freqHz s. Example:
        /// 0.5 s at 60 Hz is 500 ms or 30 cy.
        /// </summary>
        public static float Convert(float value, TimeUnits from, TimeUnits to, float freqHz)
        {
            float seconds;
            switch (from)
            {
                case TimeUnits.Seconds: seconds = value; break;
                case TimeUnits.Milliseconds: seconds = value / 1000f; break;
                case TimeUnits.Cycles: seconds = value / freqHz; break;
                default: throw new ArgumentOutOfRangeException();
            }
            switch (to)
            {
                case TimeUnits.Seconds: return seconds;
                case TimeUnits.Milliseconds: return seconds * 1000f;
                case TimeUnits.Cycles: return seconds * freqHz;
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
