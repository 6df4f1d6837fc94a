/*
 * A BaseUnit tagged "HazeUnit" that takes its long name from AppResources.HazeUnit and its short
 * name from AppResources.HU, with a default resolution of 1.
 */
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("HazeUnit")]
    public class HazeUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.HazeUnit;
            }
        }

        public override string ShortName
        {
            get
            {
                return /* T: Haze units */ AppResources.HU;
            }
        }

        protected override int GetDefaultResolution()
        {
            // 1 d.p.
            return 1;
        }
    }
}
