/*
 * Abstract batch with one THICKNESS column, whose name and units come from overridable hooks, plus
 * rule settings stored as header values. RuleCheck picks the mode: UserDefined reads each stored
 * setting with its own default, and PSPC, None, ADFT and ADFT90 return fixed values. Any other
 * stored mode makes the getters throw. WhichLimit turns the chosen limit type into the matching
 * LowLimit, Nominal or HighLimit string, and NewStatistics supplies RuleBatchStatistics.
 */
using System;
using TalriZa.Portable;

namespace TalriZa.Model
{
	public abstract class RuleBatch : Batch
	{
		protected RuleBatch(Project project, String fileName, SystemUnits units)
			: base(project, fileName, units)
		{
			// GetColumnName and GetColumnUnits are virtual and called from this constructor. A
			// subclass override therefore runs before that subclass's constructor body and must
			// not rely on its own fields.
			ColumnTypes ["THICKNESS"] = new BatchColumn(this, GetColumnName(), GetColumnUnits());

			DefaultDataColumns = new DataColumnInfo[]{ new DataColumnInfo ("THICKNESS") };
			DefaultVisibleColumns = new String[]{ "THICKNESS" };

			SetupColumns();
		}

		public String ProbeId 
		{
			get
			{
				return GetHeader("PROBE_ID", "");
			}
			set
			{
				SetHeader ("PROBE_ID", value);
			}
		}

		public String ProbeType 
		{
			get
			{
				return GetHeader("PROBE_TYPE", "");
			}
			set
			{
				SetHeader ("PROBE_TYPE", value);
			}
		}

		public RuleBatchRuleChecks RuleCheck
		{
			get
			{
				// Stored as an int. With no header the mode is None, which turns off every enabled
				// flag below.
				return (RuleBatchRuleChecks) GetHeader ("RULE_CHECK", (int)RuleBatchRuleChecks.None);
			}
			set
			{
				SetHeader ("RULE_CHECK", (int)value);
			}
		}

		public double Ninety
		{
			get
			{
				// Only UserDefined reads the stored value: PSPC fixes it at 90 and the other modes
				// return 0. The setter writes the header in any mode, so a value stored while PSPC
				// is active only shows once the mode becomes UserDefined.
				switch (RuleCheck) 
				{
					case RuleBatchRuleChecks.None:
						return 0;
					case RuleBatchRuleChecks.PSPC:
						return 90;
					case RuleBatchRuleChecks.UserDefined:
						return GetHeader ("NINETY", 80.0);
					case RuleBatchRuleChecks.ADFT:
						return 0;
					case RuleBatchRuleChecks.ADFT90:
						return 0;
					default:
						throw new Exception ("Unexecpted RuleCheck");
				}
			}
			set
			{
				SetHeader ("NINETY", value);
			}
		}

		public bool NinetyEnabled
		{
			get
			{
				switch (RuleCheck) 
				{
					case RuleBatchRuleChecks.None:
						return false;
					case RuleBatchRuleChecks.PSPC:
						return true;
					case RuleBatchRuleChecks.UserDefined:
						// Under UserDefined, a batch with no stored flag counts as enabled, and
						// the same default applies to the other Enabled properties.
						return GetHeader ("NINETY_ENABLED", true);
					case RuleBatchRuleChecks.ADFT:
						return false;
					case RuleBatchRuleChecks.ADFT90:
						return false;
					default:
						throw new Exception ("Unexecpted RuleCheck");
				}
			}
			set
			{
				SetHeader ("NINETY_ENABLED", value);
			}
		}

		public double Ten
		{
			get
			{
				switch (RuleCheck) 
				{
					case RuleBatchRuleChecks.None:
						return 0;
					case RuleBatchRuleChecks.PSPC:
						return 10;
					case RuleBatchRuleChecks.UserDefined:
						// PSPC pairs 10 here with 90 above, while UserDefined defaults to 20 and
						// 80.
						return GetHeader ("TEN", 20.0);
					case RuleBatchRuleChecks.ADFT:
						return 0;
					case RuleBatchRuleChecks.ADFT90:
						return 0;
					default:
						throw new Exception ("Unexecpted RuleCheck");
				}
			}
			set
			{
				SetHeader ("TEN", value);
			}
		}

		public double MaxValueTimesNominal
		{
			get
			{
				switch (RuleCheck) 
				{
					case RuleBatchRuleChecks.None:
						return 0;
					case RuleBatchRuleChecks.PSPC:
						return 0;
					case RuleBatchRuleChecks.UserDefined:
						// Only UserDefined uses this factor, with a default of 3.0. PSPC and every
						// other mode give 0 with the flag off.
						return GetHeader ("MAX_VALUE_TIMES_NOMINAL", 3.0);
					case RuleBatchRuleChecks.ADFT:
						return 0;
					case RuleBatchRuleChecks.ADFT90:
						return 0;
					default:
						throw new Exception ("Unexecpted RuleCheck");
				}
			}
			set
			{
				SetHeader ("MAX_VALUE_TIMES_NOMINAL", value);
			}
		}

		public bool MaxValueTimesNominalEnabled
		{
			get
			{
				switch (RuleCheck) 
				{
					case RuleBatchRuleChecks.None:
						return false;
					case RuleBatchRuleChecks.PSPC:
						return false;
					case RuleBatchRuleChecks.UserDefined:
						return GetHeader ("MAX_VALUE_TIMES_NOMINAL_ENABLED", true);
					case RuleBatchRuleChecks.ADFT:
						return false;
					case RuleBatchRuleChecks.ADFT90:
						return false;
					default:
						throw new Exception ("Unexecpted RuleCheck");
				}
			}
			set
			{
				SetHeader ("MAX_VALUE_TIMES_NOMINAL_ENABLED", value);
			}
		}

		public bool MeanBelowNominalEnabled
		{
			get
			{
				switch (RuleCheck) 
				{
					case RuleBatchRuleChecks.None:
						return false;
					case RuleBatchRuleChecks.PSPC:
						return false;
					case RuleBatchRuleChecks.UserDefined:
						return GetHeader ("MEAN_BELOW_NOMINAL_ENABLED", true);
					case RuleBatchRuleChecks.ADFT:
						return false;
					case RuleBatchRuleChecks.ADFT90:
						return false;
					default:
						throw new Exception ("Unexecpted RuleCheck");
				}
			}
			set
			{
				SetHeader ("MEAN_BELOW_NOMINAL_ENABLED", value);
			}
		}

		public bool TenEnabled
		{
			get
			{
				switch (RuleCheck) 
				{
					case RuleBatchRuleChecks.None:
						return false;
					case RuleBatchRuleChecks.PSPC:
						return true;
					case RuleBatchRuleChecks.UserDefined:
						return GetHeader ("TEN_ENABLED", true);
					case RuleBatchRuleChecks.ADFT:
						return false;
					case RuleBatchRuleChecks.ADFT90:
						return false;
					default:
						throw new Exception ("Unexecpted RuleCheck");
				}
			}
			set
			{
				SetHeader ("TEN_ENABLED", value);
			}
		}

		public String WhichLimit
		{
			get
			{
				// Read-only. Example: UserDefined with no WHICH_LIMIT header selects NominalLimit
				// and returns Nominal, while ADFT returns LowLimit. A stored limit type outside
				// the three cases throws.
				LimitTypes thisLimit = LimitTypes.LowLimit;
				switch (RuleCheck) 
				{
					case RuleBatchRuleChecks.None:
						thisLimit = LimitTypes.LowLimit;
						break;
					case RuleBatchRuleChecks.PSPC:
						thisLimit = LimitTypes.NominalLimit;
						break;
					case RuleBatchRuleChecks.UserDefined:
						thisLimit = (LimitTypes) GetHeader ("WHICH_LIMIT", (int)LimitTypes.NominalLimit);
						break;
					case RuleBatchRuleChecks.ADFT:
						thisLimit = LimitTypes.LowLimit;
						break;
					case RuleBatchRuleChecks.ADFT90:
						thisLimit = LimitTypes.LowLimit;
						break;
					default:
						throw new Exception ("Unexecpted RuleCheck");
				}
				switch (thisLimit)
				{
					case LimitTypes.LowLimit:
						return LowLimit;
					case LimitTypes.NominalLimit:
						return Nominal;
					case LimitTypes.HighLimit:
						return HighLimit;
					default:
						throw new Exception("Unexecpted Limit");
				}
			}
		}

		/// <summary>
		/// Only sides 0 and 1 have header keys, so any other side throws, and an unset side reads
		/// as an empty string.
		/// </summary>
		public String GetSideType(int side)
		{
			String key;
			switch (side) 
			{
				case 0:
					key = "SIDE_0_TYPE";
					break;
				case 1:
					key = "SIDE_1_TYPE";
					break;
				default:
					throw new Exception("Unexpected side");
			}
			return GetHeader(key, "");
		}

		public void SetSideType(int side, String sideType)
		{
			String key;
			switch (side) 
			{
			case 0:
				key = "SIDE_0_TYPE";
				break;
			case 1:
				key = "SIDE_1_TYPE";
				break;
			default:
				throw new Exception("Unexpected side");
			}
			SetHeader(key, sideType);
		}

		/// <summary>
		/// These are the values used when a subclass doesn't override: an empty name and a
		/// BaseUnits wrapping a new BaseUnit.
		/// </summary>
		protected virtual String GetColumnName()
		{
			return "";
		}

		protected virtual BaseUnits GetColumnUnits()
		{
			return new BaseUnits(new BaseUnit());
		}

		public override IBatchStatistics NewStatistics()
		{
			return new RuleBatchStatistics(this);
		}
	}
}
