/*
 * Declares two unit families, adhesion pressure in megapascals and concrete moisture as a
 * percentage. Each family has one stored unit, and that unit is also its only display unit. Each
 * class carries a UnitInfo name. Each BaseUnit gives its long and short names from the translated
 * resources and its default number of decimal places.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
    [UnitInfo("AdhesionUnits")]
    public class AdhesionUnits : BaseUnits
    {
        public AdhesionUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            // Pull-off pressures are stored in MPa.
            StoreUnit = new MPAUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            // Only MPa is offered for display, which is the same type as the stored unit.
            return new List<Type>() { typeof(MPAUnit) };
        }
    }

    [UnitInfo("MPAUnit")]
    public class MPAUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.LongMegapascal;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortMegapascal;
            }
        }

        protected override int GetDefaultResolution()
        {
            // 2 d.p.
            return 2;
        }
    }

    [UnitInfo("ConcreteMoistureUnits")]
    public class ConcreteMoistureUnits : BaseUnits
    {
        public ConcreteMoistureUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            // Moisture content is stored as a percentage.
            StoreUnit = new ConcreteMoistureUnit();
        }

        public override List<Type> GetDisplayUnits()
        {
            // As with adhesion, the stored unit is the only one offered for display.
            return new List<Type>() { typeof(ConcreteMoistureUnit) };
        }
    }

    [UnitInfo("ConcreteMoistureUnit")]
    public class ConcreteMoistureUnit : BaseUnit
    {
        public override string LongName
        {
            get
            {
                return AppResources.MoistureContent;
            }
        }

        public override string ShortName
        {
            get
            {
                return AppResources.ShortPercent;
            }
        }

        protected override int GetDefaultResolution()
        {
            // 1 d.p.
            return 1;
        }
    }
}
