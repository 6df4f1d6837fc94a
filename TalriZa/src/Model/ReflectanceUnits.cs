using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
    /// <summary>
    /// Groups the unit readings are stored in with the units they may be shown in.
    /// </summary>
    [UnitInfo("ReflectanceUnits")]
    public class ReflectanceUnits : BaseUnits
    {
        public ReflectanceUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            // Storage is always in reflectance units, whatever display unit is passed in.
            StoreUnit = new ReflectanceUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            return new List<Type>() { typeof(ReflectanceUnit) };
        }
    }
}
