/*
 * Sets up a unit group that stores values as RIQUnit and offers RIQUnit as its only display type.
 */
using TalriZa.Model;

namespace TalriZa
{
    [UnitInfo(nameof(RIQUnits))]
    public class RIQUnits : BaseUnits
    {
        public RIQUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            // Assigned after the base constructor has taken the display unit.
            StoreUnit = new RIQUnit();
        }

        public override System.Collections.Generic.List<System.Type> GetDisplayUnits()
        {
            return new System.Collections.Generic.List<System.Type>
            {
                typeof(RIQUnit)
            };
        }
    }
}
