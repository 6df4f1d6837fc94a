/*
 * Backs the page for creating a surface cleanliness batch. Init fills two string lists with the
 * descriptions of every SurfaceCleanlinessBatchMode and SurfaceCleanlinessBatchProfileCorrection
 * value, to show as choices. Each choice is kept as a typed value and also exposed as an integer
 * index, and setting either one updates the other and raises change notifications. SetupBatch
 * writes both choices onto the batch after the base setup has run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class SurfaceCleanlinessBatchNewBatchPageModel : NewBatchPageModel<SurfaceCleanlinessBatch>
    {
        public List<string> CleanlinessModes { get; } = new List<string>();

        public List<string> ProfileCorrections { get; } = new List<string>();

        public SurfaceCleanlinessBatchNewBatchPageModel(
            IModelService modelService,
            IIndexingService indexingService,
            ICollectTemplateService collectService)
            : base(modelService, indexingService, collectService)
        {
        }

        private CleanlinessModes cleanlinessModes;

        public CleanlinessModes SelectedCleanlinessMode
        {
            get => cleanlinessModes;
            set
            {
                if (cleanlinessModes == value)
                {
                    return;
                }

                cleanlinessModes = value;
                // Notifies the index too, because SelectedCleanlinessModeIndex is computed from
                // this field and has no storage of its own.
                RaisePropertyChanged(() => SelectedCleanlinessModeIndex);
                RaisePropertyChanged(() => SelectedCleanlinessMode);
            }
        }

        public int SelectedCleanlinessModeIndex
        {
            get => (int)SelectedCleanlinessMode;
            set
            {
                if (SelectedCleanlinessModeIndex == value)
                {
                    return;
                }

                // Goes through the typed setter, which stores the value and raises both
                // notifications; the equality check above stops a repeated value from doing this.
                SelectedCleanlinessMode = (CleanlinessModes)value;
                RaisePropertyChanged(() => SelectedCleanlinessModeIndex);
            }
        }

        private ProfileCorrections profileCorrection;

        public ProfileCorrections SelectedProfileCorrection
        {
            get => profileCorrection;
            set
            {
                if (profileCorrection == value)
                {
                    return;
                }

                profileCorrection = value;
                RaisePropertyChanged(() => SelectedProfileCorrectionIndex);
                RaisePropertyChanged(() => SelectedProfileCorrection);
            }
        }

        public int SelectedProfileCorrectionIndex
        {
            get => (int)SelectedProfileCorrection;
            set
            {
                if (SelectedProfileCorrectionIndex == value)
                {
                    return;
                }

                SelectedProfileCorrection = (ProfileCorrections)value;
                RaisePropertyChanged(() => SelectedProfileCorrectionIndex);
            }
        }

        public override void Init(NewBatchPageModelParameter parameter)
        {
            base.Init(parameter);

            // Enum.GetValues returns values sorted by number, so the descriptions are added in
            // that order.
            foreach (SurfaceCleanlinessBatchMode mode in Enum.GetValues(typeof(SurfaceCleanlinessBatchMode)))
            {
                CleanlinessModes.Add(mode.GetDescription());
            }

            foreach ( SurfaceCleanlinessBatchProfileCorrection mode in Enum.GetValues(typeof(SurfaceCleanlinessBatchProfileCorrection)))
            {
                ProfileCorrections.Add(mode.GetDescription());
            }
        }

        public async override Task SetupBatch()
        {
            // Awaited first, so the base setup finishes before the two choices are written onto
            // Batch.
            await base.SetupBatch();

            // The choice is narrowed to byte and then read as the batch enum, so its number
            // carries over: choice 1 becomes batch mode 1.
            Batch.CleanlinessMode = (SurfaceCleanlinessBatchMode)(byte)SelectedCleanlinessMode;
            Batch.ProfileCorrection = (SurfaceCleanlinessBatchProfileCorrection)(byte)SelectedProfileCorrection;
        }
    }
}
