/*
 * Edits the free-text comment of one reading and can append a scanned barcode to it. The Comment
 * setter writes through to the reading and marks it modified. ScanCommand goes through that
 * setter, so scanned text also updates the modified state.
 */
using System;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    public class BatchReadingNotePageModel : BatchReadingPageModel<IBatchReading>
    {
        private IBarcodeService _barcodeService;

        public BatchReadingNotePageModel(IBarcodeService barcodeService)
        {
            _barcodeService = barcodeService;
        }

        public string Comment
        {
            get
            {
                return Reading.Comment;
            }
            set
            {
                // An unchanged value returns early, so the reading is not marked modified without
                // need.
                if (string.Equals(Comment, value))
                {
                    return;
                }

                Reading.Comment = value;
                Reading.UpdateModified();
                RaisePropertyChanged();
            }
        }

        public IRelayCommand ScanCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    var barCode = await _barcodeService.ScanBarCode();
                    // A null or empty scan result leaves the comment as it was. Existing text gets
                    // a CRLF first, so each code sits on its own line; this takes two setter
                    // calls, each marking the reading modified.
                    if (!string.IsNullOrEmpty(barCode))
                    {
                        if (!string.IsNullOrEmpty(Comment))
                        {
                            Comment += "\r\n";
                        }
                        Comment += barCode;
                    }
                });
            }
        }
    }
}
