/*
 * Temperature group whose readings are stored in Celsius and shown in Celsius or Fahrenheit. Each
 * display unit carries a matching relative unit for temperature differences.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    [UnitInfo("TemperatureUnits")]
    public class TemperatureUnits : BaseUnits
    {
        public TemperatureUnits(BaseUnit displayUnit) : base(displayUnit)
        {
            StoreUnit = new CelsiusUnit();
            // Called after StoreUnit is set, so the initial display unit gets its relative unit at
            // construction.
            OnDisplayUnitChange();
        }

        public override BaseUnit DefaultImperialDisplayUnit
        {
            get { return new FahrenheitUnit(); }
        }
        
        public override List<Type> GetDisplayUnits()
        {
            return new List<Type>(new Type[] { typeof(CelsiusUnit), typeof(FahrenheitUnit) });
        }

        /// <summary>
        /// Maps Celsius to relative Celsius and Fahrenheit to relative Fahrenheit, and returns null
        /// for any other display unit.
        /// </summary>
        public override BaseUnit GetRelativeDisplayUnit()
        {
            if (DisplayUnit is CelsiusUnit)
                return new RelativeCelsiusUnit();

            if (DisplayUnit is FahrenheitUnit)
                return new RelativeFahrenheitUnit();

            return null;
        }

        public override BaseUnit GetRelativeStoreUnit()
        {
            if (StoreUnit is CelsiusUnit)
                return new RelativeCelsiusUnit();

            if (StoreUnit is FahrenheitUnit)
                return new RelativeFahrenheitUnit();

            return null;
        }

        protected override void OnDisplayUnitChange()
        {
            DisplayUnit.RelativeUnit = GetRelativeDisplayUnit();
        }
    }
}
