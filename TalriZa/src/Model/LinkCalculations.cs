namespace TalriZa.Model
{
    /// <summary>
    /// Link Calculations
    /// </summary>
    public enum LinkCalculations
    {
        /// <summary>
        /// The mean of
        /// </summary>
        MeanOf,
        /// <summary>
        /// The standard deviation of
        /// </summary>
        StandardDeviationOf,
        /// <summary>
        /// The minimum of
        /// </summary>
        MinOf,
        /// <summary>
        /// The maximum of
        /// </summary>
        MaxOf,
        /// <summary>
        /// The range of
        /// </summary>
        RangeOf,
        /// <summary>
        /// The sum of
        /// </summary>
        SumOf,
        /// <summary>
        /// The difference of
        /// </summary>
        DifferenceOf,
        /// <summary>
        /// The product of
        /// </summary>
        ProductOf,
        /// <summary>
        /// The division of
        /// </summary>
        DivisionOf,
        /// <summary>
        /// The values above of
        /// </summary>
        ValuesAboveOf,
        /// <summary>
        /// The values below of
        /// </summary>
        ValuesBelowOf,
        /// <summary>
        /// The values equal of
        /// </summary>
        ValuesEqualOf,
        /// <summary>
        /// The values between of
        /// </summary>
        ValuesBetweenOf,
    }
}
