/*
 * Celsius unit for temperature differences. From either Fahrenheit unit it scales by 5/9 with no
 * 32 offset; values from any other source are only rounded, at one decimal by default.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("RelativeCelsiusUnit")]
    public class RelativeCelsiusUnit : BaseUnit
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
            if (fromUnit is RelativeFahrenheitUnit ||
                fromUnit is FahrenheitUnit)
            {
                // A difference of 18 °F therefore gives 10, where the absolute CelsiusUnit would
                // give -7.8 for 18 °F.
                value = value * (5.0 / 9.0);
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 1;
        }
    }
}
