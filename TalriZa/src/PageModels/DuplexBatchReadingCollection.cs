/*
 * Closes the generic reading collection over duplex batch and reading types, with BatchReadingItem
 * rows. DuplexBatchReadingsPageModel names it as its collection type.
 */
namespace TalriZa.PageModels
{
    using TalriZa.Model;
    using TalriZa.Services;
    using Plugin.Geolocator.Abstractions;

    public class DuplexBatchReadingCollection : BatchReadingCollection<
                                                        BatchReadingItem,
                                                        DuplexBatch,
                                                        DuplexBatchReading>
    {}
}
