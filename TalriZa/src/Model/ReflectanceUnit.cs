/*
 * A BaseUnit tagged "ReflectanceUnit" that uses the percent sign for both its long and short names
 * and has a default resolution of two.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("ReflectanceUnit")]
    public class ReflectanceUnit : BaseUnit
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
            // 2 d.p.
            return 2;
        }
    }
}
