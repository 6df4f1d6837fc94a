/*
 * Builds the navigation for material velocity batches: a tabbed viewer for an existing batch, a
 * standalone creation flow, and a creation page pushed onto a stack that already exists. Every
 * page model is resolved from FreshIOC.Container when each method is called. The viewer uses the
 * generic BatchViewerPageModel and the Ultrasonic live, readings, details and limits tabs, which
 * MaterialThicknessBatchGui shares. Only the creation page is specific to material velocity.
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
	public class MaterialVelocityBatchGui: BatchGui
	{
		/// <summary>
		/// Tabs follow the order in which they are added to the list, so reordering these Add calls
		/// reorders the viewer.
		/// </summary>
		public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
		{
			var batchViewerMasterPage = FreshIOC.Container.Resolve<BatchViewerPageModel>();
			var pagesToAdd = new List<FreshBasePageModel<BatchPageModelParameter>>();
			pagesToAdd.Add(FreshIOC.Container.Resolve<UltrasonicBatchLiveReadingPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<UltrasonicBatchReadingsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<UltrasonicBatchDetailsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<UltrasonicBatchLimitsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
			pagesToAdd.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

			// The batch and its statistics are wrapped once in a BatchPageModelParameter and given
			// to the container with the master page and the tab array.
			var container = new FreshTabNavigationContainer<BatchViewerPageModel, BatchPageModelParameter>(
				batchViewerMasterPage, pagesToAdd.ToArray(), 2, ColorHelper.GaltadexOrange,
				new BatchPageModelParameter(batch, batchStatistics), "DryFilmThicknessBatchViewGui");

			return container;
		}

		/// <summary>
		/// Returns a separate single-page container rooted at the material velocity creation page.
		/// Project, relative path and gauge reach that page through NewBatchPageModelParameter.
		/// </summary>
		public override IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
		{
			var container = new FreshNavigationContainer<MaterialVelocityBatchNewBatchPageModel, NewBatchPageModelParameter>(
				FreshIOC.Container.Resolve<MaterialVelocityBatchNewBatchPageModel>(),
				ColorHelper.GaltadexOrange,
				new NewBatchPageModelParameter(project, projectRelativePath, gauge), "MaterialVelocityBatchNewGui");
			return container;
		}

		/// <summary>
		/// Builds no container. It pushes the same creation page onto the navigation of the page
		/// model passed in.
		/// </summary>
		public override async System.Threading.Tasks.Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
		{
			await pagemodel.CoreMethods.PushPageModel<MaterialVelocityBatchNewBatchPageModel, NewBatchPageModelParameter>(new NewBatchPageModelParameter(project, projectRelativePath, gauge), false, true);
		}

	}
}
