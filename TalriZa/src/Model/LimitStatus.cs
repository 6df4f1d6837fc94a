/*
 * Four statuses numbered 0–3; Default is the zero value.
 */
namespace TalriZa.Model
{
    public enum LimitStatus
    {
        Default,
        WithinSpecification,
        AboveSpecification,
        BelowSpecification,
    }
}
