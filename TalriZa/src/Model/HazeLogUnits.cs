/*
 * A unit set that replaces its stored unit with a new HazeLogUnit after the base constructor runs,
 * and lists HazeLogUnit as its only display unit.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("HazeLogUnits")]
    public class HazeLogUnits : BaseUnits
    {
        public HazeLogUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new HazeLogUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            return new List<Type>() { typeof(HazeLogUnit) };
        }
    }
}
