/*
 * Two choices, Report then Batch, implicitly numbered 0 and 1.
 */
namespace TalriZa.Model
{
    public enum ReportCollectTypes
    {
        Report,
        Batch
    }
}
