/*
 * Stores a high, a nominal and a low limit, each with its own enabled flag, and lets callers read
 * or write any of them by a string key. All four accessors use the same three keys: "HighLimit",
 * "Nominal" and "LowLimit". Any other key, including null, throws a plain Exception.
 */
using System;
namespace TalriZa.Model
{
    public class CollectLimitInfo
    {
        public double HighLimit { get; set; }

        public bool HighLimitEnabled { get; set; }

        public double NominalLimit { get; set; }

        public bool NominalLimitEnabled { get; set; }

        public double LowLimit { get; set; }

        public bool LowLimitEnabled { get; set; }

        /// <summary>
        /// The nominal key is "Nominal", not the property name "NominalLimit", so passing that name
        /// throws.
        /// </summary>
        public bool GetLimitEnabled(string limit)
        {
            switch (limit)
            {
                case "HighLimit":
                    return this.HighLimitEnabled;
                case "Nominal":
                    return this.NominalLimitEnabled;
                case "LowLimit":
                    return this.LowLimitEnabled;
                default:
                    throw new Exception("Invalid column limit type");
            }
        }

        /// <summary>
        /// Returns the stored value whether or not the limit is enabled; check GetLimitEnabled to
        /// see whether it applies.
        /// </summary>
        public double GetLimitValue(string limit)
        {
            switch (limit)
            {
                case "HighLimit":
                    return this.HighLimit;
                case "Nominal":
                    return this.NominalLimit;
                case "LowLimit":
                    return this.LowLimit;
                default:
                    throw new Exception("Invalid column limit type");
            }
        }

        /// <summary>
        /// Only the matching flag changes; an unknown key throws before anything is written.
        /// </summary>
        public void SetLimitEnabled(string limit, bool value)
        {
            switch (limit)
            {
                case "HighLimit":
                    this.HighLimitEnabled = value;
                    break;
                case "Nominal":
                    this.NominalLimitEnabled = value;
                    break;
                case "LowLimit":
                    this.LowLimitEnabled = value;
                    break;
                default:
                    throw new Exception("Invalid column limit type");
            }
        }

        /// <summary>
        /// Like SetLimitEnabled, this writes one field and leaves the enabled flag unchanged.
        /// </summary>
        public void SetLimitValue(string limit, double value)
        {
            switch (limit)
            {
                case "HighLimit":
                    this.HighLimit = value;
                    break;
                case "Nominal":
                    this.NominalLimit = value;
                    break;
                case "LowLimit":
                    this.LowLimit = value;
                    break;
                default:
                    throw new Exception("Invalid column limit type");
            }
        }

    }
}
