/*
 * Two unit sets that both store values in MicroSiemensPerCentimetre and convert through
 * SurfaceCleanlinessBaseUnit. ConductivityUnits offers microsiemens, millisiemens, parts per
 * million and percent salinity for display. SurfaceCleanlinessUnits offers the same four after the
 * two mass-per-area units. Neither overrides DefaultImperialDisplayUnit, so each returns the
 * display unit it was constructed with.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("ConductivityUnits")]
    public class ConductivityUnits : BaseUnits
    {
        public ConductivityUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            StoreUnit = new MicroSiemensPerCentimetre();
        }

        public override List<Type> GetDisplayUnits()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(MicroSiemensPerCentimetre));
            list.Add(typeof(MiliSiemensPerCentimetre));
            list.Add(typeof(PartsPerMillion));
            list.Add(typeof(PercentSalinity));

            return list;
        }
    }
    
    [UnitInfo("SurfaceCleanlinessUnits")]
    public class SurfaceCleanlinessUnits : BaseUnits
    {
        public SurfaceCleanlinessUnits(BaseUnit displayUnit)
            : base(displayUnit)
        {
            // The store unit matches ConductivityUnits, so values stored under either set are in
            // the same unit.
            StoreUnit = new MicroSiemensPerCentimetre();
        }

        public override List<Type> GetDisplayUnits()
        {
            List<Type> list = new List<Type>();

            list.Add(typeof(MicrogramsPerCentimetreSquared));
            list.Add(typeof(MiligramsPerMetreSquared));
            list.Add(typeof(MicroSiemensPerCentimetre));
            list.Add(typeof(MiliSiemensPerCentimetre));
            list.Add(typeof(PartsPerMillion));
            list.Add(typeof(PercentSalinity));

            return list;
        }
    }
}
