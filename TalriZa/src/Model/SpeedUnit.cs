/*
 * Abstract base for speed units. Each subclass supplies conversions to and from metres per second,
 * and Convert chains them to go from any speed unit to any other before BaseUnit rounds. The
 * constants give length and time ratios for subclasses. A source that is not a SpeedUnit yields
 * NaN instead of a number.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("SpeedUnit")]
    public abstract class SpeedUnit : BaseUnit
    {
        #region UnitConversion

        protected const double TicksPerSecond = 10000000;

        protected const double MicronsPerMillimetre = 1000;
        protected const double MillimetresPerMetre = 1000;
        protected const double MetresPerKilometre = 1000;
        protected const double CentimetresPerMetre = 100;

        protected const double ThouPerInch = 1000;
        protected const double InchesPerFoot = 12;
        protected const double FeetPerYard = 3;
        protected const double YardsPerMile = 1760;

        protected const double MillimetresPerInch = 25.4;
        protected const double InchesPerYard = 36;
        protected const double InchesPerMile = 63360;
        protected const double FeetPerMile = 5280;

        protected const double MillimetresPerFoot = 304.79999999999995;
        protected const double MillimetresPerYard = 914.3999999999999;
        protected const double MillimetresPerMile = 1609343.9999999998;

        protected const double SecondsPerMinute = 60;
        protected const double SecondsPerHour = 3600;
        protected const double SecondsPerDay = 86400;
        #endregion

        public abstract double ToMetresPerSecond(double value);
        public abstract double FromMetresPerSecond(double value);

        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            // A source outside the speed family cannot be chained through metres per second, so
            // NaN is returned; the string methods of BaseUnits then format NaN as a number and do
            // not print a dash.
            SpeedUnit speedFromUnit = fromUnit as SpeedUnit;

            if (speedFromUnit == null)
            {
                return double.NaN;
            }

            // Same-type conversion returns the input directly, so the rounding in the base step is
            // not reached on this path.
            if (this.GetType() == fromUnit.GetType())
            {
                return value;
            }

            // The source converts into metres per second and this unit converts out of it; 1 in/µs
            // shown in m/s gives 25400, which is then rounded.
            value = FromMetresPerSecond(speedFromUnit.ToMetresPerSecond(value));

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }
    }
}
