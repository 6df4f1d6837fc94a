/*
 * Speed unit in inches per microsecond. SpeedUnit converts any other speed unit through metres per
 * second using the two methods here, and four decimals are shown by default.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("InchesPerMicroSecondUnit")]
    public class InchesPerMicroSecondUnit : SpeedUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.Inches_per_Microsecond;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.in_µs;
            }
        }
        
        public override double ToMetresPerSecond(double value)
        {
            // One inch per microsecond is 1,000,000 inches per second, times 0.0254 m per inch, so
            // 1 gives 25400 m/s.
            return value * 1000000.0 * 0.0254;
        }

        public override double FromMetresPerSecond(double value)
        {
            // 39.37007874015748 is the reciprocal of 0.0254, so 5900 m/s gives about 0.2323 in/µs.
            return value * 39.37007874015748 / 1000000.0;
        }

        protected override int GetDefaultResolution()
        {
            return 4;
        }
    }
}
