/*
 * Unit set stored in grams per kilogram. Grams per kilogram or grains per pound can be chosen for
 * display, and the imperial default is a new GrainsPerPoundUnit on each call.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("SHUnits")]
    public class SHUnits : BaseUnits
    {
        public SHUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new GrammsPerKilogramUnit();
        }

        public override BaseUnit DefaultImperialDisplayUnit
        {
            get
            {
                return new GrainsPerPoundUnit();
            }
        }

        public override List<Type> GetDisplayUnits()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(GrammsPerKilogramUnit));
            list.Add(typeof(GrainsPerPoundUnit));

            return list;
        }
    }
}
