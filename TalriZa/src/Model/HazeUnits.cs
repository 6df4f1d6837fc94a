/*
 * A unit set that replaces its stored unit with a new HazeUnit after the base constructor runs,
 * and lists HazeUnit as its only display unit.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("HazeUnits")]
    public class HazeUnits : BaseUnits
    {
        public HazeUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new HazeUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            return new List<Type>() { typeof(HazeUnit) };
        }
    }
}
