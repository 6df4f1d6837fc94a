/*
 * Thickness group with readings stored in microns, shown in micron, millimetre, inch or thou, with
 * thou as the imperial default.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("ThicknessUnits")]
    public class ThicknessUnits : BaseUnits
    {
        public ThicknessUnits(BaseUnit displayUnit) : base(displayUnit)
        {
            StoreUnit = new MicronUnit();
        }

        public override BaseUnit DefaultImperialDisplayUnit
        {
            get { return new ThouUnit(); }
        }

        public override List<Type> GetDisplayUnits()
        {
            return new List<Type>(new Type[] { typeof(MicronUnit), typeof(MillimetreUnit), typeof(InchUnit), typeof(ThouUnit) });
        }
    }
}
