using System.Collections.ObjectModel;
using System.Globalization;
using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The details tab of a surface cleanliness batch: its name, its mode and profile correction,
    /// and the scaling of its maps (empty for none).
    /// </summary>
    public class SurfaceCleanlinessBatchDetailsPageModel : BatchDetailsPageModel<SurfaceCleanlinessBatch>
    {
        public SurfaceCleanlinessBatchDetailsPageModel(IModelService modelService) : base(modelService)
        {
        }

        public ObservableCollection<AdhesionBatchDetailsPageModel.DetailItem> Details { get; } = new ObservableCollection<AdhesionBatchDetailsPageModel.DetailItem>();

        /// <summary>
        /// The scaling limit in the display unit; setting an empty or invalid text turns it off.
        /// </summary>
        public string MapScaling
        {
            get
            {
                var units = Batch.GetColumn(0).GetUnits();
                return Batch.ScalingLimitEnabled ? units.ToDisplayString(Batch.ScalingLimit) : "";
            }
            set
            {
                if (value == MapScaling)
                    return;

                var units = Batch.GetColumn(0).GetUnits();
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var scaling) && scaling > 0)
                {
                    Batch.ScalingLimit = units.ToStoreValue(scaling);
                    Batch.ScalingLimitEnabled = true;
                }
                else
                {
                    Batch.ScalingLimitEnabled = false;
                }
                RaisePropertyChanged(nameof(MapScaling));
            }
        }

        public override void Init(BatchPageModelParameter parameter)
        {
            base.Init(parameter);

            Details.Add(new AdhesionBatchDetailsPageModel.DetailItem(AppResources.Mode, Batch.CleanlinessMode.GetDescription()));
            Details.Add(new AdhesionBatchDetailsPageModel.DetailItem(AppResources.ProfileCorrection, Batch.ProfileCorrection.GetDescription()));
        }
    }
}
