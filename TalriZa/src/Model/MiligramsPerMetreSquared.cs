/*
 * Milligrams-per-square-metre unit. Its factors live in SurfaceCleanlinessBaseUnit, and whole
 * numbers are shown by default.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("MiligramsPerMetreSquared")]
    public class MiligramsPerMetreSquared : SurfaceCleanlinessBaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.MiligramsPerMetreSquared;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.MiligramsPerMetreSquared;
            }
        }

        protected override int GetDefaultResolution()
        {
            return 0;
        }
    }
}
