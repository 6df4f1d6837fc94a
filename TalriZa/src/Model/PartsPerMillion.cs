/*
 * Parts-per-million unit. SurfaceCleanlinessBaseUnit converts it by a factor of 2 against the
 * microsiemens store unit, and whole numbers are shown by default.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("PartsPerMillion")]
    public class PartsPerMillion : SurfaceCleanlinessBaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.PartsPerMillion;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.PartsPerMillion;
            }
        }

        protected override int GetDefaultResolution()
        {
            return 0;
        }
    }
}
