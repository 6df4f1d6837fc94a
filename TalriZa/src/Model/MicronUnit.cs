/*
 * Micron length unit, the store unit of SurfaceProfileUnits. It scales millimetres, inches or thou
 * into microns before BaseUnit rounds the value, at one decimal by default. A source of any other
 * type is only rounded.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("MicronUnit")]
    public class MicronUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongMicron;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortMicron;
            }
        }
        
        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            if (fromUnit is MillimetreUnit)
            {
                // For example 0.05 mm gives 50 µm, 0.002 in gives 50.8 µm, and 2 thou gives 2 *
                // 25.4 = 50.8 µm.
                value *= 1000.0;
            }
            else if (fromUnit is InchUnit)
            {
                value *= 25400.0;
            }
            else if (fromUnit is ThouUnit)
            {
                value *= 25.4;
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 1;
        }
    }
}
