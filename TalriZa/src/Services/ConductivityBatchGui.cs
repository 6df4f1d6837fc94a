/*
 * Builds the navigation for conductivity batches: a tabbed viewer for an existing batch, a
 * standalone creation flow, and a creation page pushed onto a stack that already exists. Every
 * page model is resolved from FreshIOC.Container when each method is called. The viewer puts four
 * conductivity-specific tabs next to shared pages for charts, labels, notes, photos and map.
 * Unlike the other batch GUIs shown, its master page is ConductivityBatchViewerPageModel.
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
	public class ConductivityBatchGui : BatchGui
	{
		/// <summary>
		/// Tabs follow the order in which they are added to the list, so reordering these Add calls
		/// reorders the viewer.
		/// </summary>
		public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
		{
			var batchViewerMasterPage = FreshIOC.Container.Resolve<ConductivityBatchViewerPageModel>();
			var pagesToAdd = new List<FreshBasePageModel<BatchPageModelParameter>>();
			pagesToAdd.Add(FreshIOC.Container.Resolve<ConductivityBatchLiveReadingPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<ConductivityBatchReadingsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<ConductivityBatchDetailsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<ConductivityBatchLimitsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

			// The batch and its statistics are wrapped once in a BatchPageModelParameter and
			// handed to the container together with the master page and the tab array.
			var container = new FreshTabNavigationContainer<ConductivityBatchViewerPageModel, BatchPageModelParameter>(
				batchViewerMasterPage, pagesToAdd.ToArray(), 2, ColorHelper.GaltadexOrange,
				new BatchPageModelParameter(batch, batchStatistics), "ConductivityBatchViewGui");

			return container;
		}

		/// <summary>
		/// Returns a separate single-page container for a new batch. The project, its relative path
		/// and the gauge are passed to the creation page model through NewBatchPageModelParameter.
		/// </summary>
		public override IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
		{
			var container = new FreshNavigationContainer<ConductivityBatchNewBatchPageModel, NewBatchPageModelParameter>(
				FreshIOC.Container.Resolve<ConductivityBatchNewBatchPageModel>(),
				ColorHelper.GaltadexOrange,
				new NewBatchPageModelParameter(project, projectRelativePath, gauge), "ConductivityBatchNewGui");
			return container;
		}

		/// <summary>
		/// Unlike GetCreator, this builds no container. It pushes the creation page onto the
		/// navigation of the page model passed in, with the same parameter object.
		/// </summary>
		public override async System.Threading.Tasks.Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
		{
			await pagemodel.CoreMethods.PushPageModel<ConductivityBatchNewBatchPageModel, NewBatchPageModelParameter>(new NewBatchPageModelParameter(project, projectRelativePath, gauge), false, true);
		}

	}
}
