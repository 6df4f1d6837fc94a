/*
 * Unit set for temperature differences. Values are stored in RelativeCelsiusUnit, and the relative
 * Celsius or relative Fahrenheit unit can be chosen for display.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("RelativeTemperatureUnits")]
    public class RelativeTemperatureUnits : BaseUnits
    {
        public RelativeTemperatureUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new RelativeCelsiusUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(RelativeCelsiusUnit));
            list.Add(typeof(RelativeFahrenheitUnit));

            return list;
        }
    }
}
