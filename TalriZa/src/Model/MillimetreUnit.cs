/*
 * Millimetre length unit, the store unit of MaterialThicknessUnits. It scales microns, inches or
 * thou into millimetres before BaseUnit rounds the value, at four decimals by default. A source of
 * any other type is only rounded.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("MillimetreUnit")]
    public class MillimetreUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongMillimetre;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortMillimetre;
            }
        }
        
        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            if (fromUnit is MicronUnit)
            {
                // For example 500 µm gives 0.5 mm, 0.5 in gives 12.7 mm, and 500 thou gives 500 *
                // 0.0254 = 12.7 mm.
                value /= 1000.0;
            }
            else if (fromUnit is InchUnit)
            {
                value *= 25.4;
            }
            else if (fromUnit is ThouUnit)
            {
                value *= 0.0254;
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 4;
        }
    }
}
