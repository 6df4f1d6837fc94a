/*
 * Unit set for material thickness. Values are stored in millimetres, and millimetres or inches can
 * be chosen for display. The imperial default is a new InchUnit on each call.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("MaterialThicknessUnits")]
    public class MaterialThicknessUnits : BaseUnits
    {
        public MaterialThicknessUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new MillimetreUnit();
        }

        public override BaseUnit DefaultImperialDisplayUnit
        {
            get
            {
                return new InchUnit();
            }
        }

        public override List<Type> GetDisplayUnits()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(MillimetreUnit));
            list.Add(typeof(InchUnit));

            return list;
        }
    }
}
