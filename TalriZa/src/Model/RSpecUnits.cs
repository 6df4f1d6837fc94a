/*
 * A unit set that replaces its stored unit with a new RSpecUnit after the base constructor runs,
 * and lists RSpecUnit as its only display unit.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("RSpecUnits")]
    public class RSpecUnits : BaseUnits
    {
        public RSpecUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new RSpecUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            return new List<Type>() { typeof(RSpecUnit) };
        }
    }
}
