/*
 * Statistic row identifiers in three explicitly numbered blocks: 100–111 for counts, spread and
 * limit tallies, 201–209 for ninety-percent, rule and ADFT checks, and 301–305 for PA2 limits.
 */
namespace TalriZa.Model
{
    public enum StatisticsRows
    {
        Count = 100,

        Mean = 101,
        Maximum = 102,
        Minimum = 103,
        StandardDeviation = 104,
        PlusStandardDeviation = 105,
        NegStandardDeviation = 106,
        CoefficientOfVariation = 107,

        AboveHighLimit = 108,
        BelowLowLimit = 109,
        BelowNominalLimit = 110,
        AboveNominalLimit = 111,

        /// <summary>
        /// The gap 112–200 lies between the first and second blocks.
        /// </summary>
        NinetyPercentOfLimit = 201,
        NumberBelowNinetyPercent = 202,
        RuleOne = 203,
        RuleTwo = 204,
        RuleThree = 205,
        RuleFour = 206,
        RuleCheck = 207,
        ADFT = 208,
        ADFTPass = 209,

        PA2HighLimit = 301,
        PA2LowLimit = 302,
        AbovePA2HighLimit = 303,
        BelowPA2LowLimit = 304,
        PA2AverageInSpecification = 305,
    }
}
