/*
 * Converts thickness values into thou by scaling from the source unit, then passes them to the
 * base conversion for rounding.
 */
using TalriZa.Portable;
using System;
using System.Text;

namespace TalriZa.Model
{
    [UnitInfo("ThouUnit")]
    public class ThouUnit : BaseUnit
    {
        public override string LongName
        {
            get { return AppResources.LongThou; }
        }

        public override string ShortName
        {
            get { return AppResources.ShortThou; }
        }

        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            // One thou is 25.4 microns, so 254 µm becomes 10 thou. Dividing millimetres by 0.0254
            // gives 0.5 mm ≈ 19.685 thou. Any other source unit passes through unscaled.
            if (fromUnit is MicronUnit)
                value /= 25.4;
            else if (fromUnit is MillimetreUnit)
                value /= 0.0254;
            else if (fromUnit is InchUnit)
                value *= 1000;
            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 2;
        }
    }

}
