/*
 * Keeps an editable batch name for a page, reports whether that name is invalid, and renames the
 * batch through the model service either on command or when the page closes. Init copies the
 * batch's current name. Each edit raises change notifications for both the name and its validity.
 * The rename command calls the service off the UI thread and then resets the name to whatever the
 * batch now holds.
 */
using System;
using System.Threading.Tasks;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;
using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    public class BatchDetailsPageModel<T> : BatchPageModel<T>
        where T : Batch
    {
        /// <summary>
        /// True while UpdateBatchNameCommand runs, so Closed does not start another rename.
        /// </summary>
        private bool _renaming;

        public BatchDetailsPageModel(IModelService modelService) : base(modelService)
        {
        }

        private string _batchName;

        public string BatchName
        {
            get => _batchName;
            set
            {
                // Ordinal comparison means a change in case alone still counts as an edit.
                if(string.Equals(_batchName, value, StringComparison.Ordinal)) return;

                _batchName = value;

                // Validity is derived from the name, so it is re-notified too.
                RaisePropertyChanged(nameof(BatchNameInvalid));
                RaisePropertyChanged(nameof(BatchName));
            }
        }

        public bool BatchNameInvalid
        {
            get
            {
                // Trim throws if BatchName is null, so Init must set it first. A trimmed name
                // equal to the current name passes the rename check without asking the service.
                var trimmedName = BatchName.Trim();

                // input name may not be renamable due to folder already existing
                // OR the name contains a reserved character
                return trimmedName != Batch.Name && (string.IsNullOrEmpty(trimmedName) || !ModelService.BatchCanRename(Batch, trimmedName))
                    || PathHelper.MakeValidFileName(trimmedName) != trimmedName;
            }
        }

        protected override async Task Closed()
        {
            // if _batchName still doesn't match, then we should try to rename it
            if(Batch != null && Batch.Name != BatchName && !_renaming && !BatchNameInvalid)
            {
                UpdateBatchNameCommand.Execute(null);
            }

            await base.Closed();
        }

        public IRelayCommand UpdateBatchNameCommand
        {
            get
            {
                // The can-execute check disables the command while the name is invalid.
                return AddAsyncCommand(async () =>
                {
                    _renaming = true;

                    ShowBusyDelayed = true;

                    try
                    {
                        // Captured so the background work and the resync below use the same batch.
                        var batch = Batch;

                        await Task.Run(() =>
                        {
                            if (ModelService.BatchCanRename(batch, BatchName))
                            {
                                try
                                {
                                    // Failures are swallowed; the resync below reveals the
                                    // outcome.
                                    ModelService.RenameBatch(batch, BatchName);
                                }
                                catch
                                {
                                    //Ignored
                                }
                            }
                        });

                        // Resyncs with the real name, so a failed or refused rename reverts the
                        // text.
                        BatchName = batch.Name;
                    }
                    finally
                    {
                        ShowBusyDelayed = false;
                    }
                    
                    RaisePropertyChanged(nameof(BatchNameInvalid));

                    _renaming = false;
                }, () => !BatchNameInvalid);
            }
        }

        public override void Init(BatchPageModelParameter parameter)
        {
            base.Init(parameter);

            // Starts the edit from the batch's current name.
            BatchName = Batch.Name;
        }
    }
}
