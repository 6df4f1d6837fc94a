/*
 * A BaseUnit tagged "GlossUnit" that takes its long name from AppResources.GlossUnit and its short
 * name from AppResources.GU, with a default resolution of 1.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("GlossUnit")]
    public class GlossUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.GlossUnit;
            }
        }

        public override string ShortName
        {
            get
            {
                return /* T: Gloss units */ AppResources.GU;
            }
        }

        protected override int GetDefaultResolution()
        {
            // 1 d.p.
            return 1;
        }
    }
}
