/*
 * Shared conversion for the surface cleanliness units, using microsiemens per centimetre as the
 * common reference. A first block of checks brings the value from the source unit into the
 * reference. A second block then takes it from the reference into this unit before BaseUnit rounds
 * it.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    public class SurfaceCleanlinessBaseUnit : BaseUnit
    {
        protected override double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            // Because both blocks run, a conversion between two non-reference units goes through
            // the reference: 50 ppm becomes 100 here and then 0.1 when this unit is millisiemens.
            if (fromUnit is PercentSalinity)
            {
                // %-1 to uS/cm-1
                value = value * 2.0 * 10000.0;
            }

            if (fromUnit is PartsPerMillion)
            {
                // ppm-1 to uS/cm-1
                value *= 2.0;
            }

            if (fromUnit is MiliSiemensPerCentimetre)
            {
                // mS/cm-1 to uS/cm-1
                value *= 1000.0;
            }

            if (fromUnit is MiligramsPerMetreSquared)
            {
                // mg/m2-1 to uS/cm-1
                value = value / 10.0 / (1.0 / 59.375) / 0.5;
            }

            // For example 1 µg/cm² becomes 1 / (1/59.375) / 0.5 = 118.75 here, and the matching
            // target block below turns 118.75 back into 1.
            if (fromUnit is MicrogramsPerCentimetreSquared)
            {
                // ug/cm2-1 to uS/cm-1
                value = value / (1.0 / 59.375) / 0.5;
            }

            // When source and target are the same class the two factors cancel; percent to
            // percent, for instance, multiplies and then divides by 20000.
            if (this is PercentSalinity)
            {
                // %-2 to uS/cm-1
                value = value / 2.0 / 10000.0;
            }

            if (this is PartsPerMillion)
            {
                // ppm-2 to uS/cm-1
                value /= 2.0;
            }

            if (this is MiliSiemensPerCentimetre)
            {
                // mS/cm-2 to uS/cm-1
                value /= 1000.0;
            }

            if (this is MiligramsPerMetreSquared)
            {
                // uS/cm-2 to mg/m2-2
                value = (0.5 / 59.375) * value * 10.0;
            }

            if (this is MicrogramsPerCentimetreSquared)
            {
                // uS/cm-2 to ug/cm2-2
                value = (0.5 / 59.375) * value;
            }

            return base.Convert(bu, fromUnit, value, roundToResolution, resolution, roundToScale);
        }
    }
}
