/*
 * A unit set that replaces its stored unit with a new GlossUnit after the base constructor runs,
 * and offers GlossUnit as its only display unit type.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("GlossUnits")]
    public class GlossUnits : BaseUnits
    {
        public GlossUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new GlossUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            return new List<Type>() { typeof(GlossUnit) };
        }
    }
}
