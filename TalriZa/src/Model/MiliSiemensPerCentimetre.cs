/*
 * Millisiemens-per-centimetre unit. SurfaceCleanlinessBaseUnit converts it by a factor of 1000
 * against the microsiemens store unit, and three decimals are shown by default.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("MiliSiemensPerCentimetre")]
    public class MiliSiemensPerCentimetre : SurfaceCleanlinessBaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.MiliSiemensPerCentimetre;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.MiliSiemensPerCentimetre;
            }
        }

        protected override int GetDefaultResolution()
        {
            return 3;
        }
    }
}
