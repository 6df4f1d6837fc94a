/*
 * Fahrenheit unit for temperature differences. From either Celsius unit it divides by 5/9 with no
 * 32 offset; values from any other source are only rounded, at one decimal by default.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("RelativeFahrenheitUnit")]
    public class RelativeFahrenheitUnit : BaseUnit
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
            if (fromUnit is RelativeCelsiusUnit ||
                fromUnit is CelsiusUnit)
            {
                // A difference of 10 °C therefore gives 18, where the absolute FahrenheitUnit
                // would give 50 for 10 °C.
                value = value / (5.0 / 9.0);
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 1;
        }
    }
}
