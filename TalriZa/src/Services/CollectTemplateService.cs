/*
 * Reads collect layouts from indexed template files. A single collect is an archive whose "design"
 * entry holds XML for a CollectState. A multi collect is a plain XML file deserialized to
 * MultiCollect. Paths are relative to the indexing service's IndexedRoot. Every instance method
 * locks on the service instance, so file reads and index queries through one instance happen one
 * at a time.
 */
using TalriZa.Model;
using SharpCompress.Archives;
using SharpCompress.Common;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace TalriZa.Services
{
    public class CollectTemplateService : ICollectTemplateService
    {
        private IIndexingService _indexingService;

        public CollectTemplateService(IIndexingService indexingService)
        {
            _indexingService = indexingService;
        }

        /// <summary>
        /// Returns null when no entry's key is exactly "design"; the comparison is case-sensitive.
        /// </summary>
        public static CollectState LoadDesign(Stream designStream)
        {
            // LeaveStreamOpen leaves closing designStream to the caller, which owns it.
            var entry = ArchiveFactory.Open(designStream, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }).Entries.FirstOrDefault(x => x.Key == "design");

            if (entry != null)
            {
                using (var s = entry.OpenEntryStream())
                {
                    var serializer = new XmlSerializer(typeof(CollectState));
                    var xSettings = new XmlReaderSettings();
                    // With DTDs prohibited and no resolver, the XML cannot pull in external
                    // entities while the design is read.
                    xSettings.DtdProcessing = DtdProcessing.Prohibit;
                    xSettings.XmlResolver = null;
                    using (var reader = XmlReader.Create(s, xSettings))
                    {
                        CollectState ct = (CollectState)serializer.Deserialize(reader);

                        return ct;
                    }
                }
            }
            else
                return null;
        }

        /// <summary>
        /// FileMode.Open throws if the template file is missing. The using block closes the stream
        /// after LoadDesign, which leaves it open.
        /// </summary>
        public CollectState GetCollectLayout(CollectIndexed collect)
        {
            lock (this)
            {
                using (var fs = new FileStream(Path.Combine(_indexingService.IndexedRoot, collect.FilePath), FileMode.Open))
                {
                    return LoadDesign(fs);
                }
            }
        }

        public MultiCollect GetMultiCollectLayout(string indexedRelativePath)
        {
            lock (this)
            {
                // The file is read as bare XML, with no archive layer, unlike the single-collect
                // designs.
                using (var fs = new FileStream(Path.Combine(_indexingService.IndexedRoot, indexedRelativePath), FileMode.Open))
                {
                    // Need to prevent DTD processing, which is not supported
                    var serializer = new XmlSerializer(typeof(MultiCollect));
                    var xSettings = new XmlReaderSettings();
                    // CloseInput closes the file stream together with the reader, ahead of the
                    // outer using block.
                    xSettings.CloseInput = true;
                    xSettings.IgnoreWhitespace = true;
                    using (var reader = XmlReader.Create(fs, xSettings))
                        return (MultiCollect)serializer.Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// Both listing methods query the "Collects" folder with the same flags and differ only in
        /// the entry type requested.
        /// </summary>
        public List<CollectIndexed> GetCollects()
        {
            lock (this)
            {
                var colDetails = _indexingService.GetIndexed<CollectIndexed>("Collects", true, false);

                return colDetails;
            }
        }

        public List<MultiCollectIndexed> GetMultiCollects()
        {
            lock (this)
            {
                var colDetails = _indexingService.GetIndexed<MultiCollectIndexed>("Collects", true, false);

                return colDetails;
            }
        }
    }
}
