/*
 * Supplies the default handling for one kind of indexed file: GetDetails builds a new T describing
 * a path given relative to the indexing service's root. The viewer, PDF and Excel hooks do nothing
 * here, so a type whose subclass does not override them adds nothing to reports or workbooks.
 */
using TalriZa.Model;
using System.IO;
using System.Threading.Tasks;

namespace TalriZa.Services
{
    public class BaseFileIndexingService<T> : IBaseIndexedService where T : BaseIndexed, new()
    {
        private IIndexingService _indexingService;

        public BaseFileIndexingService(IIndexingService indexingService)
        {
            _indexingService = indexingService;
        }

        public IndexedType IndexedType { get; set; }

        protected IIndexingService IndexingService { get { return _indexingService; } }

        public virtual bool AffectsSubPaths { get { return false; } }

        public virtual bool AffectsParentSubPaths { get { return false; } }

        public virtual BaseIndexed GetDetails(string indexedRelativePath)
        {
            // Only the disk lookups use the full path; the returned item keeps the relative path
            // as its FilePath.
            string filePath = Path.Combine(IndexingService.IndexedRoot, indexedRelativePath);

            var result = new T
            {
                FilePath = indexedRelativePath,
                FileModified = File.GetLastWriteTime(filePath),
                IsFolder = Directory.Exists(filePath),
                IndexedType = IndexedType,
            };

            return result;
        }

        /// <summary>
        /// Returns an already completed task so callers can await every handler the same way.
        /// </summary>
        public virtual Task OpenViewer(Galtadex.Mobile.IPageModelCoreMethods coreMethods, string indexedRelativePath)
        {
            return Task.FromResult(true);
        }

        public virtual void AddPagesToDocument(string indexedRelativePath, PdfSharp.Pdf.PdfDocument document)
        {

        }

        public virtual void AddToExcel(string indexedRelativePath, FlexCel.Core.ExcelFile excel, ref int lastSheetUsed)
        {

        }
    }
}
