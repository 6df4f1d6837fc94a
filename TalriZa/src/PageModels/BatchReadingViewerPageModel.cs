/*
 * Read-only viewer for one reading, with a Done command that leaves the page and a title that
 * reads "#" plus the Id only for readings included in statistics, and is empty otherwise.
 */
using System;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;
using Galtadex.Mobile;
using Xamarin.Forms;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    public class BatchReadingViewerPageModel : BatchReadingPageModel<IBatchReading>
    {
        public BatchReadingViewerPageModel()
        {
        }

        public IRelayCommand DoneCommand
        {
            get
            {
                return AddAsyncCommand(async () =>
                {
                    await CoreMethods.PopPageModel(true);
                }, () => IsProcessingInput);
            }
        }

        public string Title
        {
            get
            {
                if (Reading.IncludeInStats)
                {
                    return string.Format("#{0}", Reading.Id);
                }
                return "";
            }
        }
    }
}
