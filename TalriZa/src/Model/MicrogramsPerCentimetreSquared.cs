/*
 * Micrograms-per-square-centimetre unit. Its factors live in SurfaceCleanlinessBaseUnit, and one
 * decimal is shown by default.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("MicrogramsPerCentimetreSquared")]
    public class MicrogramsPerCentimetreSquared : SurfaceCleanlinessBaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.ugcm2;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ugcm2;
            }
        }

        protected override int GetDefaultResolution()
        {
            return 1;
        }
    }
}
