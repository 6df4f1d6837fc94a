/*
 * Describes one measurement unit. It holds a decimal resolution, rounds and compares values at
 * that resolution, formats them as text and converts values from another unit into itself.
 * SetResolution derives every other resolution field from one integer, so the statistic variants
 * always carry one more decimal place than the display variants. The public Convert, Format and
 * Compare methods all end in the protected Convert overload. Derived units override that overload
 * to apply their own factor and then call this base version for the rounding. An optional relative
 * unit can be attached, and Clone deep-copies it.
 */
using System;

using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa.Model
{
    public class BaseUnit : ICloneable
    {
        /// <summary>
        /// Optional companion unit. When it is not null, BaseUnits uses it in place of the display
        /// unit in its relative methods.
        /// </summary>
        private BaseUnit	_relativeUnit;
        /// <summary>
        /// Number of decimal places for display; the step sizes and format strings below follow it
        /// only because every change goes through SetResolution.
        /// </summary>
        private int			_resolution;
        /// <summary>
        /// Size of one display step, 10 to the power of minus the resolution, for example 0.01 when
        /// the resolution is 2.
        /// </summary>
        private double		_scalerResolution;
        private int			_statisticResolution;
        /// <summary>
        /// Statistic counterpart of the step, one decimal finer, for example 0.001 when the
        /// resolution is 2.
        /// </summary>
        private double		_statisticScalerResolution;
        private string		_statisticStringResolution;
        private string		_stringResolution;

        public BaseUnit(int resolution)
        {
            SetResolution(resolution);
        }

        public BaseUnit()
        {
            // The constructor calls a virtual method, so a derived class's GetDefaultResolution
            // override runs before that class's own constructor body.
            SetResolution(GetDefaultResolution());
        }

        public virtual string ChartAxisName
        {
            get
            {
                return ShortName;
            }
        }

        public virtual string FullName
        {
            get
            {
                return String.Format("{0} {1}", LongName, ShortName);
            }
        }

        public virtual string LongName
        {
            get
            {
                return "";
            }
        }

        public BaseUnit RelativeUnit
        {
            get
            {
                return _relativeUnit;
            }
            set
            {
                _relativeUnit = value;
            }
        }

        public int Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {
                // Setting the resolution goes through SetResolution so the step sizes and format
                // strings are recomputed with it.
                SetResolution(value);
            }
        }

        public int StatisticResolution
        {
            get
            {
                return _statisticResolution;
            }
        }

        public double ScalerResolution
        {
            get
            {
                return _scalerResolution;
            }
        }

        public virtual string ShortName
        {
            get
            {
                return "";
            }
        }

        public double StatisticScalerResolution
        {
            get
            {
                return _statisticScalerResolution;
            }
        }

        public string StatisticStringResolution
        {
            get
            {
                return _statisticStringResolution;
            }
        }

        public string StringResolution
        {
            get
            {
                return _stringResolution;
            }
        }

        public static string ResolutionToString(int resolution)
        {
            // Builds a custom numeric format string: 3 gives "0.000", while 0 or a negative
            // resolution gives "0", a whole number.
            if (resolution > 0)
            {
                return "0." + new string('0', resolution);
            }

            return "0";
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies the resolution fields; only the relative unit is then cloned,
            // recursively, so the copy does not share it.
            BaseUnit u = (BaseUnit)MemberwiseClone();

            if (_relativeUnit != null)
            {
                u._relativeUnit = (BaseUnit)_relativeUnit.Clone();
            }

            return u;
        }

        public virtual int Compare(double a, double b)
        {
            // Both values are scaled into whole steps and rounded half away from zero before
            // comparing; with resolution 1, 1.24 and 1.2 both become 12 and compare equal, while
            // 1.26 becomes 13 and compares greater.
            double aa = Math.Round(a / _scalerResolution, MidpointRounding.AwayFromZero);
            double bb = Math.Round(b / _scalerResolution, MidpointRounding.AwayFromZero);

            return aa.CompareTo(bb);
        }

        public virtual int CompareStatistic(double a, double b)
        {
            // Same scheme as Compare but at the finer statistic step.
            double aa = Math.Round(a / _statisticScalerResolution, MidpointRounding.AwayFromZero);
            double bb = Math.Round(b / _statisticScalerResolution, MidpointRounding.AwayFromZero);

            return aa.CompareTo(bb);
        }

        public virtual double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution)
        {
            // Display path: when roundToResolution is true the converted value is rounded to the
            // display step.
            return Convert(bu, fromUnit, value, roundToResolution, _scalerResolution, true);
        }

        public virtual double ConvertStatistic(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution)
        {
            // Statistic path: the same conversion, rounded to the statistic step instead.
            return Convert(bu, fromUnit, value, roundToResolution, _statisticScalerResolution, false);
        }

        public virtual string Format(BaseUnits bu, BaseUnit fromUnit, double value)
        {
            // Always rounds, then prints exactly the resolution's number of decimals; a custom
            // format string uses the current culture's decimal separator.
            return Convert(bu, fromUnit, value, true).ToString(StringResolution);
        }

        public virtual string FormatStatistic(BaseUnits bu, BaseUnit fromUnit, double value)
        {
            return ConvertStatistic(bu, fromUnit, value, true).ToString(StatisticStringResolution);
        }

        public virtual string FormatStatisticWithName(BaseUnits bu, BaseUnit fromUnit, double value)
        {
            return String.Format("{0} {1}", ConvertStatistic(bu, fromUnit, value, true).ToString(StatisticStringResolution), ShortName);
        }

        public virtual string FormatWithName(BaseUnits bu, BaseUnit fromUnit, double value)
        {
            return String.Format("{0} {1}", Convert(bu, fromUnit, value, true).ToString(StringResolution), ShortName);
        }

        public double RoundToResolution(double value)
        {
            // Snaps to the nearest display step; with resolution 2, 2.347 becomes about 2.35
            // because the final multiplication is done in floating point.
            return Math.Round(value / _scalerResolution, MidpointRounding.AwayFromZero) * _scalerResolution;
        }

        public double RoundToStatisticResolution(double value)
        {
            return Math.Round(value / _statisticScalerResolution, MidpointRounding.AwayFromZero) * _statisticScalerResolution;
        }

        public virtual int ToBinIndex(double binsStart, double binSize, double value)
        {
            // Works in whole statistic steps: the bin start and size are floored, the value is
            // rounded, and the offset is integer-divided by the bin width. With step 0.01, start
            // 10, size 0.5 and value 11.26 this is (1126 - 1000) / 50 = 2. C# integer division
            // truncates toward zero, so a value less than one bin below the start also gives 0.
            int a = (int)Math.Floor(binsStart / _statisticScalerResolution);
            int b = (int)(Math.Floor(binSize / _statisticScalerResolution));

            return (((int)Math.Round(value / _statisticScalerResolution, MidpointRounding.AwayFromZero)) - a) / b;
        }

        protected virtual double Convert(BaseUnits bu, BaseUnit fromUnit, double value, bool roundToResolution, double resolution, bool roundToScale)
        {
            // Base step only rounds; fromUnit is not read here. With rounding off the value passes
            // through unchanged.
            if (roundToResolution)
            {
                return Math.Round(value / resolution, MidpointRounding.AwayFromZero) * resolution;
            }

            return value;
        }

        protected virtual int GetDefaultResolution()
        {
            // Read by the parameterless constructor; derived units override it to choose their own
            // number of decimals.
            return 1;
        }

        protected void SetResolution(int resolution)
        {
            _resolution = resolution;
            // Statistic values always get one more decimal place than displayed values.
            _statisticResolution = resolution + 1;

            // Math.Pow(10, -n) gives 0.1 for 1 and 1 for 0; a negative resolution gives steps of
            // 10, 100 and so on.
            _scalerResolution = Math.Pow(10, -_resolution);
            _statisticScalerResolution = Math.Pow(10, -_statisticResolution);

            _stringResolution = ResolutionToString(_resolution);
            _statisticStringResolution = ResolutionToString(_statisticResolution);
        }
    }
}
