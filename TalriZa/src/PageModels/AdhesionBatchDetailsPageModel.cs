/*
 * Builds the header and value rows shown for an adhesion batch. After the base Init sets up the
 * batch, Init appends rows in a fixed order to Details. It formats the values with the units of
 * the batch's first column and adds a limit row only when the low limit is enabled. Details raises
 * a change notice only when it is replaced by a different collection; rows added later notify
 * through the collection itself.
 */
using System.Collections.ObjectModel;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Extensions;
using TalriZa.Portable;
using TalriZa.Services;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class AdhesionBatchDetailsPageModel : BatchDetailsPageModel<AdhesionBatch>
    {
        public AdhesionBatchDetailsPageModel(IModelService modelService) : base(modelService)
        {
        }

        private ObservableCollection<DetailItem> details = new ObservableCollection<DetailItem>();
        public ObservableCollection<DetailItem> Details
        {
            get { return details; }
            set
            {
                if (Equals(details, value))
                {
                    return;
                }
                details = value;
                RaisePropertyChanged("Details");
            }
        }

        /// <summary>
        /// Each call appends rows without clearing Details, so a second call adds them again.
        /// </summary>
        public override void Init(BatchPageModelParameter parameter)
        {
            // This runs first because every row below reads Batch.
            base.Init(parameter);

            var units = this.Batch.GetColumn(0).GetUnits();
            this.Details.Add(new DetailItem(AppResources.DollySize, Batch.DollySize.GetDescription()));
            this.Details.Add(new DetailItem(AppResources.PullTo, Batch.PullToMax ? AppResources.Maximum : AppResources.Limit));
            if (Batch.GetLimitEnabled(0, "LowLimit"))
            {
                this.Details.Add(new DetailItem(AppResources.Limit, units.ToDisplayStringWithUnit(this.Batch.GetLimitValue(0, "LowLimit"))));
            }
            this.Details.Add(new DetailItem(AppResources.Layers, Batch.Layers.GetDescription()));
            // Hold time is scaled by ten and truncated, so values under 0.1 in size show Off: 0.05
            // gives 0.5, then 0, then Off; 0.5 gives 5 and shows "0.5".
            if ((int)(this.Batch.HoldTime * 10) == 0)
            {
                this.Details.Add(new DetailItem(AppResources.HoldTime, AppResources.Off));
            }
            else
            {
                this.Details.Add(new DetailItem(AppResources.HoldTime, Batch.HoldTime.ToString("F1")));
            }
           
            // The rate uses the same units as the limit, with "/s" appended.
            this.Details.Add(new DetailItem(AppResources.TargetRate, $"{units.ToDisplayStringWithUnit(Batch.TargetRate)}/s"));
            this.Details.Add(new DetailItem(AppResources.SkirtType, Batch.SkirtType.GetDescription()));
            this.Details.Add(new DetailItem(AppResources.Cutter, Batch.Cutter.GetDescription()));
        }

        /// <summary>
        /// An immutable pair, with both parts fixed at construction.
        /// </summary>
        public class DetailItem
        {
            public DetailItem(string header, string value)
            {
                Header = header;
                Value = value;
            }

            public string Header { get; }
            public string Value { get; }
        }
    }
}
