namespace TalriZa.PageModels
{
    using TalriZa.Model;

    /// <summary>
    /// Surface batch reading page model.
    /// </summary>
    public class SurfaceCleanlinessBatchReadingBasePageModel : BatchReadingPageModel<SurfaceCleanlinessBatchReading>
    {
        /// <summary>
        /// Gets the fail.
        /// </summary>
        public string Fail
        {
            get
            {
                // FailPercent is a fraction; 0.125 shows as "12.5%".
                return $"{Reading.FailPercent * 100:0.0}%";
            }
        }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        public string Maximum
        {
            get
            {
                // Column 0 supplies the units for all the values on this page.
                return Reading.Batch.GetColumn(0).GetUnits().ToDisplayStringWithUnit(Reading.Max);
            }
        }

        /// <summary>
        /// Gets the mean.
        /// </summary>
        public string Mean
        {
            get
            {
                // The mean shown is the reading's Conductivity value.
                return Reading.Batch.GetColumn(0).GetUnits().ToDisplayStringWithUnit(Reading.Conductivity);
            }
        }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        public string Minimum
        {
            get
            {
                return Reading.Batch.GetColumn(0).GetUnits().ToDisplayStringWithUnit(Reading.Min);
            }
        }

        /// <summary>
        /// Gets the pass.
        /// </summary>
        public string Pass
        {
            get
            {
                return $"{Reading.PassPercent * 100:0.0}%";
            }
        }

        /// <summary>
        /// Gets a value whether the page should show the pass/fail status as green/red box.
        /// </summary>
        /// <value>True if pass/fail colours should be displayed.</value>
        public bool ShowPassFail
        {
            get
            {
                // The pass/fail box is shown when either limit on column 0 is enabled.
                return Reading.Batch.GetLimitEnabled(0, "HighLimit") ||
                    Reading.Batch.GetLimitEnabled(0, "LowLimit");
            }
        }
    }
}
