using TalriZa.PageModels;

namespace TalriZa.Model
{
    public static class LimitStatusExtensions
    {
        /// <summary>
        /// The reading's colour state for a limit status; the two enums have the same members.
        /// </summary>
        public static ReadingStatus ToReadingStatus(this LimitStatus status)
        {
            return (ReadingStatus)status;
        }
    }
}
