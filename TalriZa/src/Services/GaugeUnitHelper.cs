using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Units of the values the packet gauges send.
    /// </summary>
    public static class GaugeUnitHelper
    {
        /// <summary>
        /// The thickness unit code of the packet gauges: 0 µm, 1 mm, 2 mils (thou), 3 inches.
        /// Any other code gives null, read as the batch's store unit.
        /// </summary>
        public static BaseUnit ThicknessUnitFromCode(int code)
        {
            switch (code)
            {
                case 0:
                    return new MicronUnit();
                case 1:
                    return new MillimetreUnit();
                case 2:
                    return new ThouUnit();
                case 3:
                    return new InchUnit();
                default:
                    return null;
            }
        }

        /// <summary>
        /// A value in the unit from, converted to the store unit of units without rounding. NaN
        /// stays NaN; a null unit, or the store unit itself, leaves the value unchanged.
        /// </summary>
        public static double ToStoreValue(BaseUnits units, BaseUnit from, double value)
        {
            if (units == null || from == null || double.IsNaN(value) || units.StoreUnit.GetType() == from.GetType())
            {
                return value;
            }

            return units.StoreUnit.Convert(units, from, value, false);
        }
    }
}
