/*
 * Grams-per-kilogram unit, used as the store unit by SHUnits. Values from GrainsPerPoundUnit are
 * converted by two multiplications; values from any other source are only rounded, at two decimals
 * by default.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("GrammsPerKilogramUnit")]
    public class GrammsPerKilogramUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongGramsPerKilogram;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortGramsPerKilogram;
            }
        }

        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            if (fromUnit is GrainsPerPoundUnit)
            {
                // For example 7 gr/lb gives 7 * 2.20462 * 0.0648, about 1.00 g/kg.
                value = value * 2.20462 *  0.0648;
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 2;
        }
    }
}
