/*
 * Fahrenheit temperature unit. When the source is CelsiusUnit it divides by 5/9 and adds 32;
 * values from any other source are only rounded, at one decimal by default.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("FahrenheitUnit")]
    public class FahrenheitUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongFahrenheit;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortFahrenheit;
            }
        }

        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            if (fromUnit is CelsiusUnit)
            {
                // For example 100 °C gives 100 / (5/9) + 32 = 212, and 0 °C gives 32.
                value = value / (5.0 / 9.0) + 32;
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 1;
        }
    }
}
