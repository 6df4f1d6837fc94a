/*
 * Unit set for relative humidity. Values are stored in RHUnit, and RHUnit is the only unit offered
 * for display.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("RHUnits")]
    public class RHUnits : BaseUnits
    {
        public RHUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new RHUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(RHUnit));

            return list;
        }
    }
}
