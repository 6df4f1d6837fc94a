/*
 * Sets up a unit group that stores values as DOIUnit and offers DOIUnit as its only display type.
 */
using TalriZa.Model;

namespace TalriZa
{
    [UnitInfo(nameof(DOIUnits))]
    public class DOIUnits : BaseUnits
    {
        public DOIUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            // Assigned after the base constructor has taken the display unit.
            StoreUnit = new DOIUnit();
        }

        public override System.Collections.Generic.List<System.Type> GetDisplayUnits()
        {
            return new System.Collections.Generic.List<System.Type>
            {
                typeof(DOIUnit)
            };
        }
    }
}
