/*
 * Computes one number from a list of other report links, such as a max, mean, sum, standard
 * deviation or count against thresholds. GetLinkStatistics resolves each linked id through the
 * page's parent report, reads every input value once, and collects all the statistics. GetValue
 * then picks the statistic that matches Calculation. It withholds the result when there are too
 * few inputs or, with ShowOnComplete, when any input has no value. For the ValuesAbove, Below and
 * Equal counts, the first link is the threshold. For ValuesBetween, the first two links are the
 * bounds, and they are not counted as readings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace TalriZa.Model
{
    public class CalculationLink : BaseLink
    {
        /// <summary>
        /// Used by the string GetValue when neither this link nor its inputs give a number of
        /// decimal places.
        /// </summary>
        private const int DefaultDecimalPoints = 2;

        /// <summary>
        /// -1 means take the largest decimal count reported by the inputs.
        /// </summary>
        public int DecimalPoints { get; set; } = -1;

        /// <summary>
        /// Ids of input links, resolved through ParentReport.GetLink. Reference values sit at the
        /// front for threshold calculations.
        /// </summary>
        public List<int> Links { get; private set; } = new List<int>();

        public string Name { get; set; } = "";

        /// <summary>
        /// When true, a value is produced only once every input link has a value.
        /// </summary>
        public bool ShowOnComplete { get; set; } = true;

        public bool ShowUnits { get; set; } = true;

        public CalculationLink(string name, LinkCalculations calculation, int decimalPoints, bool showUnits, bool showOnComplete)
        {
            this.Name = name;
            this.Calculation = calculation;
            this.DecimalPoints = decimalPoints;
            this.ShowUnits = showUnits;
            this.ShowOnComplete = showOnComplete;
        }

        public CalculationLink()
        {
        }

        public LinkCalculations Calculation { get; set; }

        public override bool IsConfigured
        {
            get
            {
                // A calculation counts as configured once it has a non-empty name.
                return Name != "";
            }
        }

        public override bool IsValue
        {
            get
            {
                return true;
            }
        }

        public override object Clone()
        {
            // The shallow base clone would share the Links list, so a fresh list is filled and the
            // clone can be edited on its own.
            CalculationLink clone = (CalculationLink)base.Clone();
            clone.Links = new List<int>();
            foreach (int link in Links)
            {
                clone.Links.Add(link);
            }
            return clone;
        }

        public override string GetName(ReportPage page)
        {
            return this.Name;
        }

        public LinkStatistics GetLinkStatistics(ReportPage page)
        {
            LinkStatistics result = new LinkStatistics();

            // General statistics
            result.Mean = 0;
            result.StandardDeviation = 0;
            result.Product = 0;
            // Maximum and Minimum start at the opposite extremes, so the first input value
            // replaces both.
            result.Maximum = double.MinValue;
            result.Minimum = double.MaxValue;
            result.Sum = 0;
            result.ValidCount = 0;
            result.Division = 0;
            result.MaxDecimalPoints = -1;

            result.ValuesAbove = 0;
            result.ValuesBelow = 0;
            result.ValuesEqual = 0;
            result.ValuesBetween = 0;

            double doubleOut;
            string unitOut;
            int decimalOut;

            // Get the service links
            int startLink;

            // ValidCount is pre-counted for the reference links so that the completion test in
            // GetValue can still compare against Links.Count. For example, ValuesBetweenOf with
            // links [min, max, a, b, c] starts at 2, and three valid readings bring it to 5.
            if (Calculation == LinkCalculations.ValuesAboveOf || Calculation == LinkCalculations.ValuesBelowOf || Calculation == LinkCalculations.ValuesEqualOf)
            {
                startLink = 1;
                result.ValidCount++;
            }
            else if (Calculation == LinkCalculations.ValuesBetweenOf)
            {
                startLink = 2;
                result.ValidCount += 2;
            }
            else
            {
                startLink = 0;
            }

            for (int i = startLink; i < Links.Count; i++)
            {
                BaseLink linkItem = page.ParentReport.GetLink(Links[i]);
                if (linkItem.GetValue(page, out doubleOut, out unitOut, out decimalOut))
                {
                    result.MaxDecimalPoints = Math.Max(decimalOut, result.MaxDecimalPoints);

                    if (Calculation == LinkCalculations.ValuesAboveOf || Calculation == LinkCalculations.ValuesBelowOf || Calculation == LinkCalculations.ValuesEqualOf)
                    {
                        // The threshold is read again for each input. If it has no value, that
                        // reading is counted in no bucket but still counts as valid.
                        BaseLink baseLinkService = page.ParentReport.GetLink(Links[0]);
                        double aboveBelowValue;
                        string unitName;
                        int resolution;

                        if (this.Links.Count > 0 && baseLinkService.GetValue(page, out aboveBelowValue, out unitName, out resolution))
                        {
                            var compare = this.CompareDouble(doubleOut, decimalOut, aboveBelowValue, resolution);
                            if (compare > 0)
                                result.ValuesAbove++;
                            else if (compare < 0)
                                result.ValuesBelow++;
                            else
                                result.ValuesEqual++;
                        }

                        // Counting results have no unit and are whole numbers, so unit and decimal
                        // places are reset for these calculations.
                        result.UnitName = "";
                        result.MaxDecimalPoints = 0;
                    }
                    else if (Calculation == LinkCalculations.ValuesBetweenOf)
                    {
                        BaseLink linkItemOne = page.ParentReport.GetLink(Links[0]);
                        BaseLink linkItemTwo = page.ParentReport.GetLink(Links[1]);

                        double minimum;
                        double maximum;
                        string minUnit;
                        string maxUnit;

                        int minDecimalPoints;
                        int maxDecimalPoints;

                        // Both bounds are inclusive, and each comparison uses the matching value's
                        // own decimal places.
                        if (this.Links.Count > 1 && linkItemOne.GetValue(page, out minimum, out minUnit, out minDecimalPoints) && this.CompareDouble(doubleOut, decimalOut, minimum, minDecimalPoints) >= 0 && linkItemTwo.GetValue(page, out maximum, out maxUnit, out maxDecimalPoints) && this.CompareDouble(doubleOut, decimalOut, maximum, maxDecimalPoints) <= 0)
                        {
                            result.ValuesBetween++;
                        }

                        result.UnitName = "";
                        result.MaxDecimalPoints = 0;
                    }
                    else
                    {
                        // If single unit then use it
                        if (unitOut != "" && result.UnitName == null)
                            result.UnitName = unitOut;
                        else if (unitOut != "" && result.UnitName != unitOut)
                            result.UnitName = "";
                    }

                    // These totals collect every valid input, whatever the calculation, including
                    // the counting ones.
                    result.Sum += doubleOut;
                    result.Maximum = Math.Max(result.Maximum, doubleOut);
                    result.Minimum = Math.Min(result.Minimum, doubleOut);
                    result.Mean += doubleOut;

                    // Product, Difference and Division start from the first reading that has a
                    // value, so inputs are taken in order: a−b−c and a/b/c.
                    if (result.ValidCount == startLink)
                    {
                        result.Product = doubleOut;
                        result.Difference = doubleOut;
                        result.Division = doubleOut;
                    }
                    else
                    {
                        result.Product *= doubleOut;
                        result.Difference -= doubleOut;

                        // A zero divisor turns Division into NaN, and NaN stays for the rest of
                        // the loop. For example, 12/3/2 gives 2, while 12/0/2 gives NaN, and
                        // DivisionOf then reports no value.
                        if (!double.IsNaN(result.Division) && Math.Abs(doubleOut - 0) > double.Epsilon)
                            result.Division /= doubleOut;
                        else
                            result.Division = double.NaN;
                    }

                    result.ValidCount++;
                }
            }

            if (result.ValidCount > 0)
            {
                // ValidCount here includes the pre-counted reference links for threshold
                // calculations.
                result.Mean = result.Mean / result.ValidCount;
                if (result.ValidCount > 1)
                {
                    // calculate standard deviation
                    for (int i = 0; i < Links.Count; i++)
                    {
                        BaseLink linkItem = page.ParentReport.GetLink(Links[i]);
                        if (linkItem.GetValue(page, out doubleOut, out unitOut, out decimalOut))
                            result.StandardDeviation += (doubleOut - result.Mean) * (doubleOut - result.Mean);
                    }

                    // This is the sample standard deviation, dividing by n−1. For inputs 2 and 4
                    // the mean is 3, the squared deviations sum to 2, and the result is √2 ≈
                    // 1.414.
                    result.StandardDeviation = Math.Sqrt(result.StandardDeviation / (result.ValidCount - 1));
                }
            }

            // UnitName is still null only when no input carried a unit. A second, different unit
            // sets it to empty, and it then stays empty, so mixed units show no unit.
            if (result.UnitName == null)
                result.UnitName = "";

            return result;
        }

        /// <summary>
        /// Passes the request on to every input link so they can record the rows they need in
        /// maxRow.
        /// </summary>
        public override void GetMaxRow(ReportPage page, Dictionary<int, int> maxRow)
        {
            for (int i = 0; i < this.Links.Count; i++)
            {
                page.ParentReport.GetLink(Links[i]).GetMaxRow(page, maxRow);
            }
        }

        public override string GetValue(ReportPage page, bool showUnits, bool showIndicator)
        {
            LinkStatistics values = GetLinkStatistics(page);

            double value;
            string unit;
            int decimalPoints;

            if (this.GetValue(page, out value, out unit, out decimalPoints))
            {
                if (decimalPoints == -1)
                    decimalPoints = DefaultDecimalPoints;

                // Example: 3.14159 with no decimal setting from anywhere uses "F2" and gives
                // "3.14".
                string formatDecimal = "F" + decimalPoints.ToString(CultureInfo.InvariantCulture);

                if (ShowUnits && unit != "")
                    return string.Format("{0} {1}", value.ToString(formatDecimal), values.UnitName);
                else
                    return value.ToString(formatDecimal);
            }
            else
                return "";
        }

        public override bool GetValue(ReportPage page, out double value, out string unit, out int decimalPoints)
        {
            // The out values default to no value, empty unit and -1 decimals, and they are
            // returned that way whenever the method returns false.
            value = 0;
            unit = "";
            decimalPoints = -1;
            LinkStatistics values = GetLinkStatistics(page);
            double? val = null;
            switch (Calculation)
            {
                case LinkCalculations.MaxOf:
                    if (values.ValidCount > 0)
                        val = values.Maximum;
                    break;
                case LinkCalculations.MeanOf:
                    if (values.ValidCount > 0)
                        val = values.Mean;
                    break;
                case LinkCalculations.MinOf:
                    if (values.ValidCount > 0)
                        val = values.Minimum;
                    break;
                case LinkCalculations.ProductOf:
                    if (values.ValidCount > 0)
                        val = values.Product;
                    break;
                case LinkCalculations.RangeOf:
                    if (values.ValidCount > 0)
                        val = Math.Abs(values.Maximum - values.Minimum);
                    break;
                case LinkCalculations.StandardDeviationOf:
                    // Standard deviation needs at least two values, since GetLinkStatistics
                    // divides by ValidCount−1.
                    if (values.ValidCount > 1)
                        val = values.StandardDeviation;
                    break;
                case LinkCalculations.SumOf:
                    if (values.ValidCount > 0)
                        val = values.Sum;
                    break;
                case LinkCalculations.DifferenceOf:
                    if (values.ValidCount > 0)
                        val = values.Difference;
                    break;
                case LinkCalculations.DivisionOf:
                    if (values.ValidCount > 0 && !double.IsNaN(values.Division))
                        val = values.Division;
                    break;
                case LinkCalculations.ValuesBelowOf:
                    if (values.ValidCount > 0)
                        val = values.ValuesBelow;
                    break;
                case LinkCalculations.ValuesAboveOf:
                    if (values.ValidCount > 0)
                        val = values.ValuesAbove;
                    break;
                case LinkCalculations.ValuesBetweenOf:
                    if (values.ValidCount > 0)
                        val = values.ValuesBetween;
                    break;
                case LinkCalculations.ValuesEqualOf:
                    if (values.ValidCount > 0)
                        val = values.ValuesEqual;
                    break;
                default:
                    // Any Calculation value not handled above throws, instead of returning false.
                    throw new Exception("Invalid Link Calculation");
            }

            // Example: with ShowOnComplete true and 3 links of which 2 have values, the
            // calculation is incomplete and no value is returned.
            bool calculationComplete = (!this.ShowOnComplete || values.ValidCount == this.Links.Count);

            if (!val.HasValue || !calculationComplete)
            {
                return false;
            }
            else
            {
                if (values.UnitName != "")
                    unit = values.UnitName;
                value = val.Value;

                // Decimal places come from this link's own setting when it has one, otherwise from
                // the most precise input. Counting calculations force the input maximum to 0.
                if (this.DecimalPoints == -1)
                    decimalPoints = values.MaxDecimalPoints;
                else
                    decimalPoints = DecimalPoints;

                return true;
            }
        }

        public override bool IsSame(BaseLink link)
        {
            // Calculations never match, so none is treated as a duplicate of another.
            return false;
        }

        // Test if the Reading Link directly references the batch to indicate the batch is in use
        public override bool UsesBatch(ReportPage page, int batchIndex)
        {
            // A calculation uses a batch when any of its inputs does, checked through each input's
            // own UsesBatch.
            for (int i = 0; i < Links.Count; i++)
            {
                if (page.ParentReport.GetLink(Links[i]).UsesBatch(page, batchIndex))
                    return true;
            }
            return false;
        }

        // Test if the Base Link directly references the link os given by the link ID
        public override bool UsesLink(ReportPage page, int linkId)
        {
            for (int i = 0; i < Links.Count; i++)
            {
                // Each input's UsesLink is true for that input's own id, so a direct reference is
                // found as well as deeper ones.
                if (page.ParentReport.GetLink(Links[i]).UsesLink(page, linkId))
                {
                    return true;
                }
            }
            return base.UsesLink(page, linkId);
        }

        // Test is the base link directly references the field name
        public override bool UsesFieldName(ReportPage page, string fieldName)
        {
            for (int i = 0; i < Links.Count; i++)
            {
                if (page.ParentReport.GetLink(Links[i]).UsesFieldName(page, fieldName))
                    return true;
            }
            return base.UsesFieldName(page, fieldName);
        }

        /// <summary>
        /// Searches by object reference rather than by id. It recurses only into inputs that are
        /// themselves calculations.
        /// </summary>
        public bool UsesLink(ReportPage page, BaseLink searchLink)
        {
            if (searchLink == this)
                return true;
            foreach (var item in this.Links)
            {
                if (page.ParentReport.GetLink(item) == searchLink)
                    return true;
                if (page.ParentReport.GetLink(item) is CalculationLink calclink && calclink.UsesLink(page, searchLink))
                    return true;
            }

            return false;
        }

        // Compare two doubles accounting for the resolution, resulting in a correct comparisons between resolutions
        private int CompareDouble(double a, int resolutionA, double b, int resolutionB)
        {
            // Each value is scaled to an integer at its own precision and then both are raised to
            // the finer one. For example, 1.25 at 2 places gives 125, and 1.3 at 1 place gives
            // 13×10 = 130, so the result is negative.
            var tempA = Math.Round(a * Math.Pow(10, resolutionA), MidpointRounding.AwayFromZero);
            var tempB = Math.Round(b * Math.Pow(10, resolutionB), MidpointRounding.AwayFromZero);

            if (resolutionA > resolutionB)
                tempB *= (int)Math.Pow(10, resolutionA - resolutionB);
            else if (resolutionA < resolutionB)
                tempA *= (int)Math.Pow(10, resolutionB - resolutionA);

            return tempA.CompareTo(tempB);
        }
    }
}
