/*
 * Inch length unit. It accepts values in microns, millimetres or thou, scales them into inches,
 * and then lets BaseUnit round them, at four decimals by default. A source of any other type is
 * only rounded.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("InchUnit")]
    public class InchUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongInch;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortInch;
            }
        }
        
        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            if (fromUnit is MicronUnit)
            {
                // 12700 microns gives 12700 / 25400 = 0.5 in, and 12.7 mm gives 12.7 / 25.4 = 0.5
                // in.
                value /= 25400.0;
            }
            else if (fromUnit is MillimetreUnit)
            {
                value /= 25.4;
            }

            if (fromUnit is ThouUnit)
            {
                // 250 thou gives 250 / 1000 = 0.25 in.
                value /= 1000.0;
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }

        protected override int GetDefaultResolution()
        {
            return 4;
        }
    }
}
