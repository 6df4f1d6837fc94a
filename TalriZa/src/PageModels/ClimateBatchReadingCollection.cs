namespace TalriZa.PageModels
{
    using TalriZa.Model;

    /// <summary>
    /// Climate batch reading collection.
    /// </summary>
    public class ClimateBatchReadingCollection : BatchReadingCollection<BatchReadingItem, ClimateBatch, ClimateBatchReading>
    {
    }
}
