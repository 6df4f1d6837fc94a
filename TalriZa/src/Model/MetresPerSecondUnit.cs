/*
 * Metres-per-second speed unit, the common reference for SpeedUnit conversions. Both of its
 * conversion methods return the value unchanged, and two decimals are shown by default.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("MetresPerSecondUnit")]
    public class MetresPerSecondUnit : SpeedUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongSpeedMps;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortSpeedMps;
            }
        }

        public override double ToMetresPerSecond(double value)
        {
            return value;
        }

        public override double FromMetresPerSecond(double value)
        {
            return value;
        }

        protected override int GetDefaultResolution()
        {
            return 2;
        }
    }
}
