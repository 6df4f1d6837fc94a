/*
 * Holds one settable interval length, a whole number of seconds.
 */
namespace TalriZa.PageModels
{
    public class ClimateIntervalDetails
    {
        public int IntervalInSeconds { get; set; }
    }
}
