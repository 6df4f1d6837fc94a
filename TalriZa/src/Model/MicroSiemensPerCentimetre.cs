/*
 * Microsiemens-per-centimetre unit, the store unit of both surface cleanliness sets.
 * SurfaceCleanlinessBaseUnit applies no factor for it as source or target, and it is shown in
 * whole numbers by default.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("MicroSiemensPerCentimetre")]
    public class MicroSiemensPerCentimetre : SurfaceCleanlinessBaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.MicroSiemensPerCentimetre;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.MicroSiemensPerCentimetre;
            }
        }

        protected override int GetDefaultResolution()
        {
            return 0;
        }
    }
}
