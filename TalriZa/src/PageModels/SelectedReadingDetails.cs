/*
 * Holds one settable integer reading number with no range enforced.
 */
namespace TalriZa.PageModels
{
    public class SelectedReadingDetails
    {
        public int ReadingNumber { get; set; }
    }
}
