/*
 * Unit set for surface profile. Values are stored in microns, and microns or thou can be chosen
 * for display. The imperial default is a new ThouUnit on each call.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("ProfileUnits")]
    public class SurfaceProfileUnits : BaseUnits
    {
        public SurfaceProfileUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new MicronUnit();
        }

        public override BaseUnit DefaultImperialDisplayUnit
        {
            get
            {
                return new ThouUnit();
            }
        }

        public override List<Type> GetDisplayUnits()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(MicronUnit));
            list.Add(typeof(ThouUnit));

            return list;
        }
    }
}
