/*
 * Describes one live reading as an id, a header, a value text, an extra value text and a status.
 * All five are set once by the constructor and are read-only outside the class.
 */
namespace TalriZa.PageModels
{
    public class LiveReadingItem
    {
        /// <summary>
        /// Stores each argument as given, with no null or range checks.
        /// </summary>
        public LiveReadingItem(int id, string header, string value, string valueEx, ReadingStatus status)
        {
            Id = id;
            Header = header;
            Value = value;
            ValueEx = valueEx;
            Status = status;
        }

        public string Header { get; private set; }

        public int Id { get; private set; }

        public ReadingStatus Status { get; private set; }

        public string Value { get; private set; }

        public string ValueEx { get; private set; }
    }
}
