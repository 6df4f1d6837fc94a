/*
 * Builds the navigation for dry film thickness batches: a tabbed viewer for an existing batch, a
 * standalone creation flow, and a creation page pushed onto a stack that already exists. Every
 * page model is resolved from FreshIOC.Container when each method is called. The viewer uses the
 * generic BatchViewerPageModel as master and four dry-film-thickness tabs ahead of the shared
 * chart, label, note, photo and map pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services
{
	public class DryFilmThicknessBatchGui: BatchGui
	{
		/// <summary>
		/// Tabs follow the order in which they are added to the list, so reordering these Add calls
		/// reorders the viewer.
		/// </summary>
		public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
		{
			var batchViewerMasterPage = FreshIOC.Container.Resolve<BatchViewerPageModel>();
			var pagesToAdd = new List<FreshBasePageModel<BatchPageModelParameter>>();
			pagesToAdd.Add(FreshIOC.Container.Resolve<DryFilmThicknessBatchLiveReadingPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<DryFilmThicknessBatchReadingsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<DryFilmThicknessBatchDetailsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<DryFilmThicknessBatchLimitsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

			// The batch and its statistics are wrapped once in a BatchPageModelParameter and given
			// to the container together with the master page and the tab array.
			var container = new FreshTabNavigationContainer<BatchViewerPageModel, BatchPageModelParameter>(
				batchViewerMasterPage, pagesToAdd.ToArray(), 2, ColorHelper.GaltadexOrange,
				new BatchPageModelParameter(batch, batchStatistics), "DryFilmThicknessBatchViewGui");

			return container;
		}

		/// <summary>
		/// Returns a separate single-page container whose root is the dry film thickness creation
		/// page. That page gets the project, its relative path and the gauge as one
		/// NewBatchPageModelParameter.
		/// </summary>
		public override IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
		{
			var container = new FreshNavigationContainer<DryFilmThicknessBatchNewBatchPageModel, NewBatchPageModelParameter>(
				FreshIOC.Container.Resolve<DryFilmThicknessBatchNewBatchPageModel>(),
				ColorHelper.GaltadexOrange,
				new NewBatchPageModelParameter(project, projectRelativePath, gauge), "DryFilmThicknessBatchNewGui");
			return container;

		}
		/// <summary>
		/// Builds no container. It pushes the creation page onto the navigation of the page model
		/// passed in, which is how creation is appended to a flow already running.
		/// </summary>
		public override async System.Threading.Tasks.Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
		{
			await pagemodel.CoreMethods.PushPageModel<DryFilmThicknessBatchNewBatchPageModel, NewBatchPageModelParameter>(new NewBatchPageModelParameter(project, projectRelativePath, gauge), false, true);
		}

	}
}
