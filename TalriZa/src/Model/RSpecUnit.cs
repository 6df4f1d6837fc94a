/*
 * A BaseUnit tagged "RSpecUnit" that uses the degree sign for both its long and short names and
 * has a default resolution of 1.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("RSpecUnit")]
    public class RSpecUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return "°";
            }
        }

        public override string ShortName
        {
            get
            {
                return "°";
            }
        }

        protected override int GetDefaultResolution()
        {
            // 1 d.p.
            return 1;
        }
    }
}
