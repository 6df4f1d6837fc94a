using System.Threading.Tasks;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The batch and its statistics handed to a batch viewer and each of its tabs.
    /// </summary>
    public class BatchPageModelParameter
    {
        public BatchPageModelParameter(Batch batch, IBatchStatistics statistics)
        {
            Batch = batch;
            Statistics = statistics;
        }

        public Batch Batch { get; }

        public IBatchStatistics Statistics { get; }
    }

    /// <summary>
    /// Base of the batch viewer and its tabs. The page model that calls SetHandleBatchUpdatedMessage
    /// (the viewer) is told through OnBatchUpdated when CheckBatchChanged finds the batch changed;
    /// every open one is told through OnStatsiticsUpdated when the viewer has recalculated the
    /// statistics.
    /// </summary>
    public class BatchPageModel<T> : FreshBasePageModel<BatchPageModelParameter>
        where T : Batch
    {
        private const string BatchUpdatedMessage = "BatchUpdatedMessage";
        private readonly IModelService _modelService;
        private Batch.StateStruct _checkedState;

        public BatchPageModel(IModelService modelService)
        {
            _modelService = modelService;
        }

        public T Batch { get; private set; }

        public IBatchStatistics BatchStatistics { get; private set; }

        public IModelService ModelService => _modelService;

        public override void Init(BatchPageModelParameter parameter)
        {
            base.Init(parameter);
            Batch = (T)parameter.Batch;
            BatchStatistics = parameter.Statistics;
            _checkedState = Batch.State;
        }

        /// <summary>
        /// Sends the batch-updated message when the batch has changed since the last check.
        /// </summary>
        protected Task CheckBatchChanged()
        {
            var state = Batch.State;
            if (!state.Equals(_checkedState))
            {
                _checkedState = state;
                MessagingCenterHelper.Send<Batch>(this, BatchUpdatedMessage, Batch);
            }
            return Task.CompletedTask;
        }

        protected void SetHandleBatchUpdatedMessage()
        {
            MessagingCenterHelper.Subscribe<Batch>(this, BatchUpdatedMessage, (sender, batch) =>
            {
                if (batch == Batch)
                    Device.BeginInvokeOnMainThread(async () => await OnBatchUpdated());
            });
        }

        protected virtual Task OnBatchUpdated()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnStatsiticsUpdated()
        {
            return Task.CompletedTask;
        }

        protected override async Task Opened()
        {
            MessagingCenterHelper.Subscribe(this, TalriZaMessages.BatchStatisticsUpdatedMessage, sender =>
            {
                // The viewer that sends it may hold the batch under another batch type.
                if (sender.GetType().GetProperty(nameof(Batch))?.GetValue(sender) == Batch)
                    Device.BeginInvokeOnMainThread(async () => await OnStatsiticsUpdated());
            });
            await base.Opened();
        }

        protected override async Task Closed()
        {
            MessagingCenterHelper.Unsubscribe(this, TalriZaMessages.BatchStatisticsUpdatedMessage);
            MessagingCenterHelper.Unsubscribe<Batch>(this, BatchUpdatedMessage);
            await base.Closed();
        }
    }
}
