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
            // Storage and display both use GlossUnit here, matching GetDisplayUnits.
            StoreUnit = new GlossUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            return new List<Type>() { typeof(GlossUnit) };
        }
    }
}
