/*
 * Runs on a background task and writes the data of every indexed file found under each given
 * indexed relative path into one new workbook, which is then saved to the destination path. Each
 * file is added by the indexing service, which writes into the shared workbook.
 */
using TalriZa.Model;
using FlexCel.XlsAdapter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class ExportService : IExportService
    {
        private IIndexingService _indexingService;
        private Dictionary<IndexedType, Type> _exporters = new Dictionary<IndexedType, Type>();

        public ExportService(IIndexingService indexingService)
        {
            _indexingService = indexingService;
        }

        public Task ExportToExcel(string rootPath, IEnumerable<string> indexedRelativePaths, string destinationPath)
        {
            return Task.Run(() =>
            {
                FlexCel.Core.ExcelFile xls = new FlexCel.XlsAdapter.XlsFile(true);
                xls.NewFile(1);

                // Every AddToExcel call gets this by reference, so any column advance made for one
                // file carries over to the next file.
                var colOffset = 0;

                foreach (var p in indexedRelativePaths)
                {
                    foreach (var i in _indexingService.GetIndexed(p, true, true))
                    {
                        _indexingService.AddToExcel(i.FilePath, xls, ref colOffset);
                    }
                }

                xls.Save(destinationPath);
            });
        }
    }
}
