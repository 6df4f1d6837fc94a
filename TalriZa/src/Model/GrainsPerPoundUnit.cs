/*
 * Grains-per-pound unit. Values from GrammsPerKilogramUnit are converted by two divisions; values
 * from any other source are only rounded, at one decimal by default.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("GrainsPerPoundUnit")]
    public class GrainsPerPoundUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongGrainsPerPound;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortGrainsPerPound;
            }
        }

        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            if (fromUnit is GrammsPerKilogramUnit)
            {
                // Dividing by 0.0648 and then by 2.20462 turns 1 g/kg into about 7.0, the inverse
                // of the multiplication in GrammsPerKilogramUnit.
                value = value / 0.0648 / 2.20462;
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 1;
        }
    }
}
