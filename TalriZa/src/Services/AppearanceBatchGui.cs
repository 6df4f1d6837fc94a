/*
 * Supplies the screens for appearance batches: a tabbed viewer for an existing batch and a page
 * for creating a new one. Every page model is resolved from the FreshIOC container, not
 * constructed directly. A new batch can be created in two ways. One pushes the creator page onto a
 * page's existing navigation. The other wraps the creator in its own navigation container. In both
 * cases the creator page receives a NewBatchPageModelParameter built from the project, its
 * relative path and the gauge.
 */
using TalriZa.Model;
using TalriZa.PageModels;
using Galtadex.Mobile;
using System.Threading.Tasks;
using System.Collections.Generic;
using TalriZa.Helpers;

namespace TalriZa.Services
{
    public class AppearanceBatchGui : BatchGui
    {
        /// <summary>
        /// Builds one tab container rooted at BatchViewerPageModel, with ten tab page models. The
        /// four appearance-specific pages come first, then six generic batch pages. A single
        /// BatchPageModelParameter carrying the batch and its statistics is handed to the container
        /// alongside them.
        /// </summary>
        public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
        {
            var pagemodel = FreshIOC.Container.Resolve<BatchViewerPageModel>();

            // The order of the Add calls fixes the order of the array passed to the container, so
            // inserting a page shifts every later entry.
            var pagemodels = new List<FreshBasePageModel<BatchPageModelParameter>>();
            pagemodels.Add(FreshIOC.Container.Resolve<AppearanceBatchLiveReadingPageModel>());
            pagemodels.Add(FreshIOC.Container.Resolve<AppearanceBatchReadingsPageModel>());
            pagemodels.Add(FreshIOC.Container.Resolve<AppearanceBatchDetailsPageModel>());
            pagemodels.Add(FreshIOC.Container.Resolve<AppearanceBatchLimitsPageModel>());

            pagemodels.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
            pagemodels.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
            pagemodels.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());
            pagemodels.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
            pagemodels.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
            pagemodels.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

            var vm = new FreshTabNavigationContainer<BatchViewerPageModel, BatchPageModelParameter>(pagemodel, pagemodels.ToArray(), 2, ColorHelper.GaltadexOrange, new BatchPageModelParameter(batch, batchStatistics), "AppearanceBatchViewGui");
            return vm;

        }

        /// <summary>
        /// Pushes the creator onto the navigation of the page model passed in, so the caller's
        /// existing stack is kept rather than replaced.
        /// </summary>
        public async override Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
        {
            var appendparam = new NewBatchPageModelParameter(project, projectRelativePath, gauge);
            await pagemodel.CoreMethods.PushPageModel<AppearanceBatchNewBatchPageModel, NewBatchPageModelParameter>(appendparam, false, true);
        }

        /// <summary>
        /// Unlike AppendCreator, this returns a separate, named navigation container whose root is
        /// the creator page.
        /// </summary>
        public override IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
        {
            var data = new NewBatchPageModelParameter(project, projectRelativePath, gauge);

            var vm = new FreshNavigationContainer<AppearanceBatchNewBatchPageModel, NewBatchPageModelParameter>(FreshIOC.Container.Resolve<AppearanceBatchNewBatchPageModel>(), ColorHelper.GaltadexOrange, data, "AppearanceBatchNewGui");
            return vm;
        }
    }
}
