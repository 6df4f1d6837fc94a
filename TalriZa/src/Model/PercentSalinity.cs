/*
 * Percent salinity unit, shown with a plain percent sign. SurfaceCleanlinessBaseUnit converts it
 * by a factor of 20000 against the microsiemens store unit, and four decimals are shown by
 * default.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("PercentSalinity")]
    public class PercentSalinity : SurfaceCleanlinessBaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.PercentSalinity;
            }
        }

        public override string ShortName
        {
            get
            {
                return "%";
            }
        }

        protected override int GetDefaultResolution()
        {
            return 4;
        }
    }
}
