/*
 * Unit set for material velocity. Values are stored in metres per second, and metres per second or
 * inches per microsecond can be chosen for display. The imperial default is a new
 * InchesPerMicroSecondUnit on each call.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("MaterialVelocityUnits")]
    public class MaterialVelocityUnits : BaseUnits
    {
        public MaterialVelocityUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new MetresPerSecondUnit();
        }

        public override BaseUnit DefaultImperialDisplayUnit
        {
            get
            {
                return new InchesPerMicroSecondUnit();
            }
        }

        public override List<Type> GetDisplayUnits()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(MetresPerSecondUnit));
            list.Add(typeof(InchesPerMicroSecondUnit));

            return list;
        }
    }
}
