namespace TalriZa.Model
{
    /// <summary>
    /// Link Statistics
    /// </summary>
    public struct LinkStatistics
    {
        /// <summary>
        /// The difference
        /// </summary>
        public double Difference;
        /// <summary>
        /// The division
        /// </summary>
        public double Division;
        /// <summary>
        /// The maximum
        /// </summary>
        public double Maximum;
        /// <summary>
        /// The mean
        /// </summary>
        public double Mean;
        /// <summary>
        /// The minimum
        /// </summary>
        public double Minimum;
        /// <summary>
        /// The product
        /// </summary>
        public double Product;
        /// <summary>
        /// The standard deviation
        /// </summary>
        public double StandardDeviation;
        /// <summary>
        /// The sum
        /// </summary>
        public double Sum;
        /// <summary>
        /// The name of the unit
        /// </summary>
        public string UnitName;
        /// <summary>
        /// The valid count
        /// </summary>
        public int ValidCount;
        /// <summary>
        /// The values above
        /// </summary>
        public int ValuesAbove;
        /// <summary>
        /// The values below
        /// </summary>
        public int ValuesBelow;
        /// <summary>
        /// The values between
        /// </summary>
        public int ValuesBetween;
        /// <summary>
        /// The values equal
        /// </summary>
        public int ValuesEqual;
        /// <summary>
        /// The maximum decimal points
        /// </summary>
        public int MaxDecimalPoints;
    }
}
