/*
 * A BaseUnit tagged with UnitInfo "DOIUnit" whose long and short names are both empty strings and
 * whose default resolution is 1.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("DOIUnit")]
    public class DOIUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return "";
            }
        }

        public override string ShortName
        {
            get
            {
                return "";
            }
        }

        protected override int GetDefaultResolution()
        {
            // 1 d.p.
            return 1;
        }
    }
}
