/*
 * Maps each batch type to the screens used to view a batch of that type and to create a new one.
 * BatchGui supplies do-nothing defaults: GetViewer and GetCreator return null, and AppendCreator
 * returns a task that is already finished. Each subclass overrides all three methods for one batch
 * type. GetViewer resolves a root viewer and a list of tab page models from FreshIOC and wraps
 * them in a tab container that receives the batch and its statistics. GetCreator wraps the type's
 * new-batch page in its own navigation container, while AppendCreator pushes that same page onto
 * the navigation of an existing page model.
 */
using System;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using Xamarin.Forms;

namespace TalriZa.Services
{
    /// <summary>
    /// The class is not abstract, so an instance of BatchGui itself yields null containers and an
    /// append that does nothing.
    /// </summary>
    public class BatchGui
    {
        /// <summary>
        /// A null result is what the base gives for every batch type; the overrides return a
        /// navigation container rooted at their new-batch page.
        /// </summary>
        public virtual IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
        {
            // To be overridden
            return null;
        }

        /// <summary>
        /// Task.FromResult(true) is already completed, so awaiting the base version returns at once
        /// without any navigation.
        /// </summary>
        public virtual System.Threading.Tasks.Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
        {
            // To be overridden
            return System.Threading.Tasks.Task.FromResult(true);
        }

        public virtual IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
        {
            // To be overridden
            return null;
        }
    }

    /// <summary>
    /// Builds climate batch screens; the viewer reuses the generic BatchViewerPageModel as its root
    /// and gets ten tabs, four climate-specific pages followed by six pages shared with the other
    /// batch types.
    /// </summary>
    public class ClimateBatchGui : BatchGui
    {
        public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
        {
            // The root page model that the tab pages below are attached to.
            var root = FreshIOC.Container.Resolve<BatchViewerPageModel>();

            // The order of this list is the order handed to the tab container: live reading,
            // readings, details and limits first, then the individuals chart, histogram, labels,
            // note, photos and map pages.
            var items = new System.Collections.Generic.List<Galtadex.Mobile.FreshBasePageModel<BatchPageModelParameter>>();
            items.Add(FreshIOC.Container.Resolve<ClimateBatchLiveReadingPageModel>());
            items.Add(FreshIOC.Container.Resolve<ClimateBatchReadingsPageModel>());
            items.Add(FreshIOC.Container.Resolve<ClimateBatchDetailsPageModel>());
            items.Add(FreshIOC.Container.Resolve<ClimateBatchLimitsPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

            // The batch and its statistics reach the pages only through this
            // BatchPageModelParameter; the last argument is a name that differs for each batch
            // type and for viewer versus creator.
            return new Galtadex.Mobile.FreshTabNavigationContainer<BatchViewerPageModel, BatchPageModelParameter>(root, items.ToArray(), 2, ColorHelper.GaltadexOrange, new BatchPageModelParameter(batch, batchStatistics), "ClimateBatchViewGui");
        }

        public override Galtadex.Mobile.IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
        {
            // Starts a new navigation stack whose first page is the climate new-batch page, seeded
            // with the project, its relative path and the gauge.
            return new Galtadex.Mobile.FreshNavigationContainer<ClimateBatchNewBatchPageModel, NewBatchPageModelParameter>(FreshIOC.Container.Resolve<ClimateBatchNewBatchPageModel>(),
                ColorHelper.GaltadexOrange, new NewBatchPageModelParameter(project, projectRelativePath, gauge), "ClimateBatchNewGui");
        }

        public async override System.Threading.Tasks.Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
        {
            // Unlike GetCreator, this puts the new-batch page on the stack that already holds
            // pagemodel; every override passes false and true as the two flags.
            await pagemodel.CoreMethods.PushPageModel<ClimateBatchNewBatchPageModel, NewBatchPageModelParameter>(new NewBatchPageModelParameter(project, projectRelativePath, gauge), false, true);
        }
    }

    /// <summary>
    /// Differs from the climate layout in two ways: the root is AdhesionBatchViewerPageModel, and
    /// there is no limits page, so nine tabs are built instead of ten.
    /// </summary>
    public class AdhesionBatchGui : BatchGui
    {
        public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
        {
            var root = FreshIOC.Container.Resolve<AdhesionBatchViewerPageModel>();

            var items = new System.Collections.Generic.List<Galtadex.Mobile.FreshBasePageModel<BatchPageModelParameter>>();
            items.Add(FreshIOC.Container.Resolve<AdhesionBatchLiveReadingPageModel>());
            items.Add(FreshIOC.Container.Resolve<AdhesionBatchReadingsPageModel>());
            items.Add(FreshIOC.Container.Resolve<AdhesionBatchDetailsPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

            // The first type argument is the adhesion-specific viewer, matching the type of root.
            return new Galtadex.Mobile.FreshTabNavigationContainer<AdhesionBatchViewerPageModel, BatchPageModelParameter>(root, items.ToArray(), 2, ColorHelper.GaltadexOrange, new BatchPageModelParameter(batch, batchStatistics), "AdhesionBatchViewGui");
        }

        public override Galtadex.Mobile.IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
        {
            return new Galtadex.Mobile.FreshNavigationContainer<AdhesionBatchNewBatchPageModel, NewBatchPageModelParameter>(FreshIOC.Container.Resolve<AdhesionBatchNewBatchPageModel>(),
                ColorHelper.GaltadexOrange, new NewBatchPageModelParameter(project, projectRelativePath, gauge), "AdhesionBatchNewGui");
        }

        public async override System.Threading.Tasks.Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
        {
            await pagemodel.CoreMethods.PushPageModel<AdhesionBatchNewBatchPageModel, NewBatchPageModelParameter>(new NewBatchPageModelParameter(project, projectRelativePath, gauge), false, true);
        }
    }
   
    /// <summary>
    /// Same ten-tab layout as climate, including a limits page, but rooted at its own
    /// ConcreteMoistureBatchViewerPageModel.
    /// </summary>
    public class ConcreteMoistureBatchGui : BatchGui
    {
        public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
        {
            var root = FreshIOC.Container.Resolve<ConcreteMoistureBatchViewerPageModel>();

            var items = new System.Collections.Generic.List<Galtadex.Mobile.FreshBasePageModel<BatchPageModelParameter>>();
            items.Add(FreshIOC.Container.Resolve<ConcreteMoistureBatchLiveReadingPageModel>());
            items.Add(FreshIOC.Container.Resolve<ConcreteMoistureBatchReadingsPageModel>());
            items.Add(FreshIOC.Container.Resolve<ConcreteMoistureBatchDetailsPageModel>());
            items.Add(FreshIOC.Container.Resolve<ConcreteMoistureBatchLimitsPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());           
            items.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

            return new Galtadex.Mobile.FreshTabNavigationContainer<ConcreteMoistureBatchViewerPageModel, BatchPageModelParameter>(root, items.ToArray(), 2, ColorHelper.GaltadexOrange, new BatchPageModelParameter(batch, batchStatistics), "ConcreteMoistureBatchViewGui");
        }

        public override Galtadex.Mobile.IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
        {
            return new Galtadex.Mobile.FreshNavigationContainer<ConcreteMoistureBatchNewBatchPageModel, NewBatchPageModelParameter>(FreshIOC.Container.Resolve<ConcreteMoistureBatchNewBatchPageModel>(),
                ColorHelper.GaltadexOrange, new NewBatchPageModelParameter(project, projectRelativePath, gauge), "ConcreteMoistureBatchNewGui");
        }

        public async override System.Threading.Tasks.Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
        {
            await pagemodel.CoreMethods.PushPageModel<ConcreteMoistureBatchNewBatchPageModel, NewBatchPageModelParameter>(new NewBatchPageModelParameter(project, projectRelativePath, gauge), false, true);
        }
    }

    /// <summary>
    /// Follows the climate layout exactly, with the generic BatchViewerPageModel root and
    /// duplex-specific pages for the first four tabs.
    /// </summary>
    public class DuplexBatchGui : BatchGui
    {
        public override IFreshNavigationService GetViewer(Batch batch, IBatchStatistics batchStatistics)
        {
            var root = FreshIOC.Container.Resolve<BatchViewerPageModel>();

            var items = new System.Collections.Generic.List<Galtadex.Mobile.FreshBasePageModel<BatchPageModelParameter>>();
            items.Add(FreshIOC.Container.Resolve<DuplexBatchLiveReadingPageModel>());
            items.Add(FreshIOC.Container.Resolve<DuplexBatchReadingsPageModel>());
            items.Add(FreshIOC.Container.Resolve<DuplexBatchDetailsPageModel>());
            items.Add(FreshIOC.Container.Resolve<DuplexBatchLimitsPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchIndividualsChartPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchHistogramChartPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchLabelsPageModel>());   
            items.Add(FreshIOC.Container.Resolve<BatchNotePageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchPhotosPageModel>());
            items.Add(FreshIOC.Container.Resolve<BatchMapPageModel>());

            return new Galtadex.Mobile.FreshTabNavigationContainer<BatchViewerPageModel, BatchPageModelParameter>(root, items.ToArray(), 2, ColorHelper.GaltadexOrange, new BatchPageModelParameter(batch, batchStatistics), "DuplexBatchViewGui");
        }

        public override Galtadex.Mobile.IFreshNavigationService GetCreator(Project project, string projectRelativePath, IGauge gauge)
        {
            return new Galtadex.Mobile.FreshNavigationContainer<DuplexBatchNewBatchPageModel, NewBatchPageModelParameter>(FreshIOC.Container.Resolve<DuplexBatchNewBatchPageModel>(),
                ColorHelper.GaltadexOrange, new NewBatchPageModelParameter(project, projectRelativePath, gauge), "DuplexBatchNewGui");
        }

        public async override System.Threading.Tasks.Task AppendCreator(FreshBasePageModelBase pagemodel, Project project, string projectRelativePath, IGauge gauge)
        {
            await pagemodel.CoreMethods.PushPageModel<DuplexBatchNewBatchPageModel, NewBatchPageModelParameter>(new NewBatchPageModelParameter(project, projectRelativePath, gauge), false, true);
        }
    }
}
