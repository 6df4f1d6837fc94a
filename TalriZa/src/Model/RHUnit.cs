/*
 * Relative humidity unit with no conversion override, so BaseUnit only rounds its values, at one
 * decimal by default; both of its names are the percent sign.
 */
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    [UnitInfo("RHUnit")]
    public class RHUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return "%";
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
            return 1;
        }
    }
}
