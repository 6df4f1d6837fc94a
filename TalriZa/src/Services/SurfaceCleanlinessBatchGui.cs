/*
 * Supplies the navigation screens for surface cleanliness batches. These are a tabbed viewer for
 * an existing batch and a new-batch page, which comes either as its own navigation container or
 * pushed onto a current page's stack. Page models are resolved from the FreshIOC container on each
 * call. The batch, statistics, project and gauge reach them through the parameter objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services
{
    public class SurfaceCleanlinessBatchGui : BatchGui
    {
        public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
        {
            var viewer = FreshIOC.Container.Resolve<SurfaceCleanlinessBatchViewerPageModel>();

            // The order of this list sets the tab order, starting with the live reading panel and
            // ending with the map.
            var panels = new List<FreshBasePageModel<BatchPageModelParameter>>();
            panels.Add(FreshIOC.Container.Resolve<SurfaceCleanlinessBatchLiveReadingPageModel>());
            panels.Add(FreshIOC.Container.Resolve<SurfaceCleanlinessBatchReadingsPageModel>());
            panels.Add(FreshIOC.Container.Resolve<SurfaceCleanlinessBatchDetailsPageModel>());
            panels.Add(FreshIOC.Container.Resolve<SurfaceCleanlinessBatchLimitsPageModel>());
            panels.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
            panels.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
            panels.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());
            panels.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
            panels.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
            panels.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

            // The batch and its statistics are bundled into one BatchPageModelParameter that the
            // container receives along with the viewer and the panel array.
            return new FreshTabNavigationContainer<SurfaceCleanlinessBatchViewerPageModel, BatchPageModelParameter>(viewer, panels.ToArray(), 2, ColorHelper.GaltadexOrange, new BatchPageModelParameter(batch, batchStatistics), "SurfaceCleanlinessBatchViewGui");
        }

        public override IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
        {
            // Builds a separate navigation root for the new-batch page, carrying the project, its
            // relative path and the gauge.
            return new FreshNavigationContainer<SurfaceCleanlinessBatchNewBatchPageModel, NewBatchPageModelParameter>(
                FreshIOC.Container.Resolve<SurfaceCleanlinessBatchNewBatchPageModel>(),
                ColorHelper.GaltadexOrange,
                new NewBatchPageModelParameter(project, projectRelativePath, gauge), "SurfaceCleanlinessBatchNewGui");

        }

        public override async Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
        {
            // Unlike GetCreator, this adds the new-batch page to the navigation of an existing
            // page model instead of creating a container, and the returned task completes when
            // that push finishes.
            await pagemodel.CoreMethods.PushPageModel<SurfaceCleanlinessBatchNewBatchPageModel, NewBatchPageModelParameter>(
                new NewBatchPageModelParameter(project, projectRelativePath, gauge), false, true);

        }
    }
}
