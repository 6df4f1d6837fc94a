/*
 * Same four members, in the same order, as LimitStatus, numbered 0–3.
 */
namespace TalriZa.PageModels
{
    /// <summary>
    /// ReadingStatus
    /// </summary>
    public enum ReadingStatus
    {
        Default,
        WithinSpecification,
        AboveSpecification,
        BelowSpecification,
    }
}
