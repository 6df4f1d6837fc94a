/*
 * Lists the readings of an adhesion batch and overrides ReadingInfoCommand. The tapped row opens a
 * modal tab container with tabs for details, pull chart, photo, note and map, in that order,
 * starting on the first tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;
using Galtadex.Mobile;

namespace TalriZa.PageModels
{
	public class AdhesionBatchReadingsPageModel : BatchReadingsPageModel<BatchReadingItem, AdhesionBatch, AdhesionBatchReading, AdhesionBatchReadingCollection>
	{
		public AdhesionBatchReadingsPageModel(IModelService modelService, ISettingsService settingsService)
			: base(modelService, settingsService)
		{
		}

		public override IRelayCommand<BatchReadingItem> ReadingInfoCommand => AddAsyncCommand(async (BatchReadingItem readingitem) =>
		{
			var moistureBatchReadingsPageModel = FreshIOC.Container.Resolve<BatchReadingViewerPageModel>();

			var moistureReadingPages = new List<FreshBasePageModel<IBatchReadingPageModelParameter>>
			{
				FreshIOC.Container.Resolve<BatchReadingDetailsPageModel>(),
				FreshIOC.Container.Resolve<AdhesionBatchReadingPullChartPageModel>(),
				FreshIOC.Container.Resolve<AdhesionBatchReadingPhotoPageModel>(),
				FreshIOC.Container.Resolve<BatchReadingNotePageModel>(),
				FreshIOC.Container.Resolve<BatchReadingMapPageModel>()
			};

			// The reading is looked up in Batch by readingitem.Row. One parameter wrapping it is
			// handed to the container for all its tabs.
			var container = new FreshTabNavigationContainer<BatchReadingViewerPageModel, IBatchReadingPageModelParameter>(moistureBatchReadingsPageModel,
				moistureReadingPages.ToArray(),
				0,
				ColorHelper.GaltadexOrange,
				new BatchReadingPageModelParameter<IBatchReading>(Batch.GetReading(readingitem.Row)),
				"BatchReadingGui");

			await CoreMethods.PushNewNavigationServiceModal(container);
		}, (BatchReadingItem readingitem) => IsProcessingInput);
	}
}
