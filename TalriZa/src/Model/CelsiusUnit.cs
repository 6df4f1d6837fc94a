/*
 * Celsius temperature unit. When the source is FahrenheitUnit it subtracts 32 and scales by 5/9;
 * from any other source the value is only rounded, at one decimal by default.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("CelsiusUnit")]
    public class CelsiusUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongCelsius;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortCelsius;
            }
        }

        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            if (fromUnit is FahrenheitUnit)
            {
                // For example 212 °F gives (212 - 32) * 5/9 = 100, and 32 °F gives 0.
                value = (value - 32.0) * (5.0 / 9.0);
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 1;
        }
    }
}
