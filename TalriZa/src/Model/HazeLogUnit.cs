/*
 * A BaseUnit tagged "HazeLogUnit" that takes its long name from AppResources.LogHaze and its short
 * name from AppResources.HULOG, with a default resolution of 1.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("HazeLogUnit")]
    public class HazeLogUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LogHaze;
            }
        }

        public override string ShortName
        {
            get
            {
                return /* T: Log haze units */ AppResources.HULOG;
            }
        }

        protected override int GetDefaultResolution()
        {
            // 1 d.p.
            return 1;
        }
    }
}
