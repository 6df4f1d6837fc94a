/*
 * Extends the base column statistics with rule results for a rule-based batch.
 * GetFormattedStatistics takes the base list and, when the batch is a RuleBatch, appends one entry
 * for each enabled rule, then a combined verdict. For the ADFT and ADFT90 checks it also appends a
 * derived statistic and an optional comparison against the nominal limit. Every rule except the
 * ADFT comparison measures against the limit named by WhichLimit for this column. This class only
 * reads BelowNinety, so that field must hold its count before the list is built.
 */
using System;
using System.Collections.Generic;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Portable;

namespace TalriZa.Model {
	public class RuleBatchColumnStatistics: BatchColumnStatistics {
		/// <summary>
		/// These constants become the Id of each appended entry; the ADFT id is used by both the
		/// ADFT and the ADFT90 statistic.
		/// </summary>
		public const string NinetyPercentOfLimit = "NinetyPercentOfLimit";
		public const string NumberBelowNinetyPercent = "NumberBelowNinetyPercent";
		public const string RuleOne = "RuleOne";
		public const string RuleTwo = "RuleTwo";
		public const string RuleThree = "RuleThree";
		public const string RuleFour = "RuleFour";
		public const string RuleCheck = "RuleCheck";
		public const string ADFT = "ADFT";
		public const string ADFTPass = "ADFTPass";

		/// <summary>
		/// The count behind rule one: it is shown with its share of IncludedCount, and any value
		/// above zero fails that rule and the combined check.
		/// </summary>
		public int BelowNinety;

		public RuleBatchColumnStatistics (Batch batch, int column) : base (batch, column)
		{
			
		}

		public override List<FormattedStatistic> GetFormattedStatistics ()
		{
			var formattedStatistics = base.GetFormattedStatistics ();
			var units = Batch.GetColumn (Column).GetUnits ();
			// For any other batch type the cast yields null and only the base statistics are
			// returned.
			var ruleBatch = Batch as RuleBatch;

			if (ruleBatch != null) {
				if (ruleBatch.NinetyEnabled) {
					// The limit is scaled by the Ninety percentage, e.g. a limit of 100 with
					// Ninety at 90 gives 90.
					var nintyPercentOfLimit = ruleBatch.GetLimitValue (Column, ruleBatch.WhichLimit) * (ruleBatch.Ninety / 100d);
					formattedStatistics.Add (new FormattedStatistic {
						Id = NinetyPercentOfLimit,
						Header = string.Format (AppResources.XPercentOfX, ruleBatch.Ninety.ToString ("0.0"), ruleBatch.GetRawLimitName (ruleBatch.WhichLimit)),
						Value = units.ToDisplayString (nintyPercentOfLimit),
						RawValue = units.ToDisplayValue (nintyPercentOfLimit),
						RawDecimalPoint = units.DisplayUnit.Resolution,
						RawUnit = (units.DisplayUnit.ShortName)
					});

					formattedStatistics.Add (new FormattedStatistic {
						Id = NumberBelowNinetyPercent, 
						Header = string.Format (AppResources.NumberReadingsXPercentOfX, ruleBatch.Ninety, ruleBatch.GetRawLimitName (ruleBatch.WhichLimit)),
						Value = $"{BelowNinety} ({(Math.Round (BelowNinety / (double)IncludedCount * 100, 1, System.MidpointRounding.AwayFromZero)).ToString ("0.0")}%)",
						RawValue = BelowNinety,
						RawDecimalPoint = 0,
						RawUnit = ""
			        });

					formattedStatistics.Add (new FormattedStatistic {
						Id = RuleOne,
						Header = string.Format (AppResources.XPercentOfTheX, ruleBatch.Ninety, ruleBatch.GetRawLimitName (ruleBatch.WhichLimit)),
						Value = BelowNinety == 0 ? AppResources.Pass : AppResources.Fail,
						RawValue = 0,
						RawDecimalPoint = 0,
						RawUnit = ""
					});
				}

				if (ruleBatch.TenEnabled) {
					double percentBelow;
					// Only "LowLimit" and "Nominal" are accepted; any other WhichLimit throws. For
					// example, 2 of 40 readings below the chosen limit gives 5 percent.
					switch (ruleBatch.WhichLimit) {
						case "LowLimit":
							percentBelow = (BelowLowLimitCount / (double)IncludedCount) * 100;
							break;
						case "Nominal":
							percentBelow = (BelowNominalLimitCount / (double)IncludedCount) * 100;
							break;
						default:
							throw new Exception ("Unexpected limit for rule check");
					}

					formattedStatistics.Add (new FormattedStatistic {
						Id = RuleTwo,
						Header = string.Format (AppResources.NoMoreThanXPercentOfTheReadingsBelowTheX, ruleBatch.Ten, ruleBatch.GetRawLimitName (ruleBatch.WhichLimit)),
						Value = DoubleHelper.Compare (percentBelow, ruleBatch.Ten, 1) <= 0 ? AppResources.Pass : AppResources.Fail,
						RawValue = 0,
						RawDecimalPoint = 0,
						RawUnit = ""
					});
				}

				if (ruleBatch.MaxValueTimesNominalEnabled) {
					// Maximum is checked against the limit times the factor, e.g. limit 100 and
					// factor 1.5 allow a maximum up to 150.
					var passed = units.CompareStored (Maximum, ruleBatch.GetLimitValue (Column, ruleBatch.WhichLimit) * ruleBatch.MaxValueTimesNominal) <= 0;

			
					formattedStatistics.Add (new FormattedStatistic {
						Id = RuleThree,
						Header = string.Format (AppResources.MaximumValueIsNoMoreThanXTimesTheX, ruleBatch.MaxValueTimesNominal.ToString ("F1"), ruleBatch.GetRawLimitName (ruleBatch.WhichLimit)),
						Value = passed ? AppResources.Pass : AppResources.Fail,
						RawValue = 0,
						RawDecimalPoint = 0,
						RawUnit = ""
					});
				}

				if (ruleBatch.MeanBelowNominalEnabled) {
					// Passes when the mean compares at or above the chosen limit.
					var passed = units.CompareStatistic (Mean, ruleBatch.GetLimitValue (Column, ruleBatch.WhichLimit)) >= 0;

					formattedStatistics.Add (new FormattedStatistic {
						Id = RuleFour,
						Header = string.Format (AppResources.MeansIsNotBelowTheX, ruleBatch.GetRawLimitName (ruleBatch.WhichLimit)),
						Value = passed ? AppResources.Pass : AppResources.Fail,
						RawValue = 0,
						RawDecimalPoint = 0,
						RawUnit = ""
					});
				}

				// The combined verdict recomputes the below-limit percentage with the same switch,
				// so an unexpected WhichLimit also throws here.
				if (ruleBatch.NinetyEnabled || ruleBatch.MeanBelowNominalEnabled || ruleBatch.MaxValueTimesNominalEnabled || ruleBatch.TenEnabled) {

					var ruleName = "";
					double percentBelow;
					switch (ruleBatch.WhichLimit) {
						case "LowLimit":
							percentBelow = (BelowLowLimitCount / (double)IncludedCount) * 100;
							break;
						case "Nominal":
							percentBelow = (BelowNominalLimitCount / (double)IncludedCount) * 100;
							break;
						default:
							throw new Exception ("Unexpected limit for rule check");
					}

					// ruleName stays empty for any RuleCheck value not listed, leaving the
					// verdict's header blank.
					switch (ruleBatch.RuleCheck) {
						case RuleBatchRuleChecks.PSPC:
						case RuleBatchRuleChecks.ADFT:
						case RuleBatchRuleChecks.ADFT90:
							ruleName = string.Format (AppResources.AllRulesX, ruleBatch.RuleCheck.GetDescription ());
							break;
						case RuleBatchRuleChecks.UserDefined:
							ruleName = string.Format (AppResources.AllRulesX, string.Format ("{0}/{1}", ruleBatch.Ninety.ToString ("0.0"), ruleBatch.Ten.ToString ("0.0")));
							break;
					}

					var limit = ruleBatch.GetLimitValue (Column, ruleBatch.WhichLimit);
					// Each flag is the inverse of its single-rule test and only counts when that
					// rule is enabled, so the verdict passes only if every enabled rule passes.
					var percentBelowNinetyFail = ruleBatch.NinetyEnabled && BelowNinety > 0;
					var percentBelowTenFail = ruleBatch.TenEnabled && DoubleHelper.Compare (percentBelow, ruleBatch.Ten, 1) > 0;
					var maxTimesNominalFail = ruleBatch.MaxValueTimesNominalEnabled && units.CompareStored (Maximum, limit * ruleBatch.MaxValueTimesNominal) > 0;
					var meanBelowNominalFail = ruleBatch.MeanBelowNominalEnabled && units.CompareStatistic (Mean, limit) < 0;


					var passed = !(percentBelowNinetyFail || percentBelowTenFail || maxTimesNominalFail || meanBelowNominalFail);

					formattedStatistics.Add (new FormattedStatistic {
						Id = RuleCheck,
						Header = ruleName,
						Value = passed ? AppResources.Pass : AppResources.Fail,
						RawValue = 0,
						RawDecimalPoint = 0,
						RawUnit = ""
					});
				}

				// Needs at least 30 included readings; the value is the mean minus 0.84 standard
				// deviations, e.g. mean 50 and deviation 5 give 45.8.
				if (ruleBatch.RuleCheck == RuleBatchRuleChecks.ADFT && IncludedCount >= 30) {
					var adft = Mean - (0.84 * StandardDeviation);

					formattedStatistics.Add (new FormattedStatistic {
						Id = ADFT,
						Header = AppResources.ADFT,
						Value = units.ToStatisticString (adft),
						RawValue = units.ToStatisticValue (adft),
						RawDecimalPoint = units.DisplayUnit.StatisticResolution,
						RawUnit = (units.DisplayUnit.ShortName)
					});

					// Compared against the Nominal limit whatever WhichLimit is, and only when
					// that limit is enabled for the column.
					if (ruleBatch.GetLimitEnabled (Column, "Nominal")) {
						var adftPass = units.CompareStatistic (adft, ruleBatch.GetLimitValue (Column, "Nominal")) >= 0;
						formattedStatistics.Add (new FormattedStatistic {
							Id = ADFTPass,
							Header = AppResources.ADFTGreaterThanOrEqualToNDFT,
							Value = adftPass ? AppResources.Pass : AppResources.Fail,
							RawValue = 0,
							RawDecimalPoint = 0,
							RawUnit = "",
						});
					}
				}

				if (ruleBatch.RuleCheck == RuleBatchRuleChecks.ADFT90 && IncludedCount >= 30) {
					// Same layout as the ADFT block but with 1.28 standard deviations, e.g. mean
					// 50 and deviation 5 give 43.6.
					var adft = Mean - (1.28 * StandardDeviation);

					formattedStatistics.Add (new FormattedStatistic {
						Id = ADFT,
						Header = AppResources.ADFT90,
						Value = units.ToStatisticString (adft),
						RawValue = units.ToStatisticValue (adft),
						RawDecimalPoint = units.DisplayUnit.StatisticResolution,
						RawUnit = units.DisplayUnit.ShortName
					});

					if (ruleBatch.GetLimitEnabled (Column, "Nominal")) {
						var adftPass = units.CompareStatistic (adft, ruleBatch.GetLimitValue (Column, "Nominal")) >= 0;
						formattedStatistics.Add (new FormattedStatistic {
							Id = ADFTPass,
							Header = AppResources.ADFTGreaterThanOrEqualToNDFT,
							Value = adftPass ? AppResources.Pass : AppResources.Fail,
							RawValue = 0,
							RawDecimalPoint = 0,
							RawUnit = ""
						});
					}
				}
			}

			// The order is fixed: base statistics first, then the rule entries, then the combined
			// verdict, then any ADFT entries.
			return formattedStatistics;
		}
	}
}
