/*
 * Pairs a store unit, in which values are kept, with a display unit used to show them. Every
 * conversion calls the target unit's Convert with the other unit as the source. Outgoing values,
 * whether display, statistic or relative, are converted from the store unit into the display unit
 * or its relative unit. Values coming in through ToStoreValue go the other way without rounding.
 * Most members lock on one padlock object, and Clone gives each copy its own. Derived sets replace
 * StoreUnit in their constructors and list the display unit types that can be chosen.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    public class BaseUnits : ICloneable
    {
        /// <summary>
        /// Controls rounding in ToDisplayValue, ToStatisticValue and their relative forms only;
        /// every string method rounds regardless of it.
        /// </summary>
        private bool _defaultRounding;
        private BaseUnit _displayUnit;
        /// <summary>
        /// Lock object for every synchronized member. C# lock is re-entrant, so a locked method
        /// that calls another locked method of the same instance does not block itself.
        /// </summary>
        private object _padlock;
        /// <summary>
        /// Unit that stored values are expressed in. The constructor starts with a plain BaseUnit
        /// at resolution 1, which derived constructors replace.
        /// </summary>
        private BaseUnit _storeUnit;
        /// <summary>
        /// Display unit given to the constructor; it keeps that value when DisplayUnit is later
        /// changed.
        /// </summary>
        private BaseUnit _defaultDisplayUnit;

        public BaseUnits(BaseUnit displayUnit)
        {
            _padlock = new object();
            _defaultRounding = true;
            _storeUnit = new BaseUnit();
            _displayUnit = displayUnit;
            _defaultDisplayUnit = displayUnit;
        }

        public bool DefaultRounding
        {
            get
            {
                lock (_padlock)
                {
                    return _defaultRounding;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _defaultRounding = value;
                }
            }
        }

        public virtual BaseUnit DefaultDisplayUnit
        {
            get
            {
                lock (_padlock)
                {
                    return _defaultDisplayUnit;
                }
            }
        }

        public virtual BaseUnit DefaultImperialDisplayUnit
        {
            get
            {
                lock (_padlock)
                {
                    // The base set has no separate imperial choice and returns the default display
                    // unit; derived sets override this to return a new unit instance on each call.
                    return _defaultDisplayUnit;
                }
            }
        }

        public BaseUnit DisplayUnit
        {
            get
            {
                lock (_padlock)
                {
                    return _displayUnit;
                }
            }
            set
            {
                lock (_padlock)
                {
                    // The hook runs while the lock is still held, so an override sees the new unit
                    // and no other locked member of this instance can run in between.
                    _displayUnit = value;
                    OnDisplayUnitChange();
                }
            }
        }

        public virtual bool HasChoices
        {
            get
            {
                return true;
            }
        }

        public BaseUnit StoreUnit
        {
            get
            {
                lock (_padlock)
                {
                    return _storeUnit;
                }
            }
            // Only derived classes can change the store unit, as their constructors do.
            protected set
            {
                lock (_padlock)
                {
                    _storeUnit = value;
                }
            }
        }

        protected internal object Padlock
        {
            get
            {
                return _padlock;
            }
            // Replacing this object makes every locked member of this instance synchronize on the
            // new one, which may also be used by other objects.
            set
            {
                _padlock = value;
            }
        }

        public virtual object Clone()
        {
            lock (_padlock)
            {
                // After the shallow copy, the clone gets a fresh lock and its own store and
                // display units, so it neither locks on nor changes this instance's units;
                // _defaultDisplayUnit still refers to the same object.
                BaseUnits bu = (BaseUnits)MemberwiseClone();

                bu._padlock = new object();
                bu._storeUnit = (BaseUnit)_storeUnit.Clone();
                bu._displayUnit = (BaseUnit)_displayUnit.Clone();

                return bu;
            }
        }

        public virtual int CompareDisplay(double a, double b)
        {
            // Inputs are taken to be already in display units; they are only compared at the
            // display step, with no conversion.
            return _displayUnit.Compare(a, b);
        }

        public virtual int CompareStatistic(double a, double b)
        {
            // Both stored values are converted to statistic display values, rounded when
            // DefaultRounding is set, and then compared at the statistic step.
            return _displayUnit.CompareStatistic(ToStatisticValue(a), ToStatisticValue(b));
        }

        public virtual int CompareStored(double a, double b)
        {
            // Stored values are converted to display units first, so two stored values that differ
            // only below the display step compare as equal.
            return _displayUnit.Compare(ToDisplayValue(a), ToDisplayValue(b));
        }

        public virtual double FormatStoreValue(double value)
        {
            lock (_padlock)
            {
                // Source and target are both the store unit, so no factor applies and the value is
                // only rounded to the store unit's own step.
                return _storeUnit.Convert(this, _storeUnit, value, true);
            }
        }

        public virtual List<Type> GetDisplayUnits()
        {
            // Empty in the base; derived sets return the unit types offered for display.
            return new List<Type>();
        }

        public virtual BaseUnit GetRelativeDisplayUnit()
        {
            return null;
        }

        public virtual BaseUnit GetRelativeStoreUnit()
        {
            return null;
        }

        public virtual void SetupForBatch(Batch batch)
        {
        }

        public virtual int ToBinIndex(double binsStart, double binSize, double value)
        {
            lock (_padlock)
            {
                // Bins are computed at the display unit's statistic step, so binsStart, binSize
                // and value must all be in display units.
                return _displayUnit.ToBinIndex(binsStart, binSize, value);
            }
        }

        public virtual string ToDisplayString(double value)
        {
            lock (_padlock)
            {
                // NaN is rendered as a dash instead of being converted and formatted.
                if (double.IsNaN(value))
                {
                    return "-";
                }

                // The display unit converts from the store unit, rounds to its display step and
                // prints its number of decimals.
                return _displayUnit.Format(this, _storeUnit, value);
            }
        }

        public virtual string ToDisplayStringWithUnit(double value)
        {
            lock (_padlock)
            {
                if (double.IsNaN(value))
                {
                    return "-";
                }

                return _displayUnit.FormatWithName(this, _storeUnit, value);
            }
        }

        public virtual double ToDisplayValue(double value)
        {
            lock (_padlock)
            {
                // Rounds only when DefaultRounding is true; ToDisplayValueNoRound below never
                // rounds.
                return _displayUnit.Convert(this, _storeUnit, value, DefaultRounding);
            }
        }

        public virtual double ToDisplayValueNoRound(double value)
        {
            lock (_padlock)
            {
                return _displayUnit.Convert(this, _storeUnit, value, false);
            }
        }

        public virtual string ToRelativeDisplayString(double value)
        {
            lock (_padlock)
            {
                if (double.IsNaN(value))
                {
                    return "-";
                }

                // When the display unit has a relative companion, that companion formats the
                // value; otherwise the ordinary display string is returned.
                if (_displayUnit.RelativeUnit != null)
                {
                    return _displayUnit.RelativeUnit.Format(this, _storeUnit, value);
                }

                return ToDisplayString(value);
            }
        }

        public virtual string ToRelativeDisplayStringWithUnit(double value)
        {
            lock (_padlock)
            {
                if (double.IsNaN(value))
                {
                    return "-";
                }

                if (_displayUnit.RelativeUnit != null)
                {
                    return _displayUnit.RelativeUnit.FormatWithName(this, _storeUnit, value);
                }

                return ToDisplayStringWithUnit(value);
            }
        }

        public virtual double ToRelativeDisplayValue(double value)
        {
            lock (_padlock)
            {
                if (_displayUnit.RelativeUnit != null)
                {
                    // The relative unit converts from the store unit, not from the display unit.
                    return _displayUnit.RelativeUnit.Convert(this, _storeUnit, value, DefaultRounding);
                }

                return ToDisplayValue(value);
            }
        }

        public virtual string ToRelativeStatisticString(double value)
        {
            lock (_padlock)
            {
                if (double.IsNaN(value))
                {
                    return "-";
                }

                if (_displayUnit.RelativeUnit != null)
                {
                    return _displayUnit.RelativeUnit.FormatStatistic(this, _storeUnit, value);
                }

                return ToStatisticString(value);
            }
        }

        public virtual string ToRelativeStatisticStringWithUnit(double value)
        {
            lock (_padlock)
            {
                if (_displayUnit.RelativeUnit != null)
                {
                    return _displayUnit.RelativeUnit.FormatStatisticWithName(this, _storeUnit, value);
                }

                return ToStatisticStringWithUnit(value);
            }
        }

        public virtual double ToRelativeStatisticValue(double value)
        {
            lock (_padlock)
            {
                if (_displayUnit.RelativeUnit != null)
                {
                    return _displayUnit.RelativeUnit.ConvertStatistic(this, _storeUnit, value, DefaultRounding);
                }

                return ToStatisticValue(value);
            }
        }

        public virtual string ToStatisticString(double value)
        {
            lock (_padlock)
            {
                if (double.IsNaN(value))
                {
                    return "-";
                }

                return _displayUnit.FormatStatistic(this, _storeUnit, value);
            }
        }

        public virtual string ToStatisticStringWithUnit(double value)
        {
            lock (_padlock)
            {
                if (double.IsNaN(value))
                {
                    return "-";
                }

                return _displayUnit.FormatStatisticWithName(this, _storeUnit, value);
            }
        }

        public virtual double ToStatisticValue(double value)
        {
            lock (_padlock)
            {
                return _displayUnit.ConvertStatistic(this, _storeUnit, value, DefaultRounding);
            }
        }

        public virtual double ToStoreValue(string value)
        {
            lock (_padlock)
            {
                return _storeUnit.Convert(this, _displayUnit, Convert.ToDouble(value), false);
            }
        }

        public virtual double ToStoreValue(double value)
        {
            lock (_padlock)
            {
                return _storeUnit.Convert(this, _displayUnit, value, false);
            }
        }

        /// <summary>
        /// Called by the DisplayUnit setter while the lock is held; empty in the base.
        /// </summary>
        protected virtual void OnDisplayUnitChange()
        {
        }
    }
}
