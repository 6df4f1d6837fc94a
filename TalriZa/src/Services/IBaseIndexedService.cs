/*
 * Per-type handler for indexed items: details lookup, opening a viewer, and adding an item to a
 * PDF document or an Excel workbook, with flags for whether changes reach sub-paths or parent
 * sub-paths.
 */
using TalriZa.Model;
using Galtadex.Mobile;
using FlexCel.Core;
using PdfSharp.Pdf;
using System.Threading.Tasks;

namespace TalriZa.Services
{
    public interface IBaseIndexedService
    {
        IndexedType IndexedType { get; set; }
        bool AffectsSubPaths { get; }
        bool AffectsParentSubPaths { get; }

        BaseIndexed GetDetails(string indexedRelativePath);
        Task OpenViewer(IPageModelCoreMethods coreMethods, string indexedRelativePath);
        void AddPagesToDocument(string indexedRelativePath, PdfDocument document);
        /// <summary>
        /// lastSheetUsed is passed by ref so the sheet position carries from one call to the next.
        /// </summary>
        void AddToExcel(string indexedRelativePath, ExcelFile excel, ref int lastSheetUsed);
    }
}
