/*
 * Builds the application's startup state: the constructor sets the resource culture from the
 * platform's ILocalize and adds one converter to the application resources. It then fills the
 * shared FreshIOC container in a fixed order and shows the main menu. RegisterServices runs first
 * because each later step resolves a service it registers (gauge types, models, indexing, cloud)
 * and adds its entries to the instance it gets. The gauge types, batch types, indexers and cloud
 * providers are therefore held inside those services, which the rest of the app reaches through
 * the same container.
 */
using Galtadex.Mobile;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using TalriZa.Converters;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Portable;
using TalriZa.Services;
using Xamarin.Forms;

namespace TalriZa
{
    /// <summary>
    /// The Forms application. MainActivity registers the platform services (application info,
    /// Bluetooth, localisation, log and the host services) before it creates the App; the App
    /// registers the portable services, the gauge types, the batch types, the indexers and the
    /// cloud providers, and shows the main menu.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Passed below as the name of the root navigation container; being public and const, other
        /// code can use the same name.
        /// </summary>
        public const string DefaultNavigationServiceName = "DefaultNavigationServiceName";

        public App()
        {
            // Runs before any registration, so AppResources text read by later steps is already in
            // the device's culture. ILocalize must be in the container by now, which MainActivity
            // ensures by registering it before it calls new App().
            AppResources.Culture = FreshIOC.Container.Resolve<ILocalize>().GetCurrentCultureInfo();

            // BatchesPage's row template reads this converter from the application's resources.
            Resources = new ResourceDictionary { { "booleanToGridLengthConverter", new BooleanToGridLengthConverter() } };

            // The order of these calls matters: the four after RegisterServices each resolve a
            // service that RegisterServices registered, and resolving an interface with no
            // registration fails.
            RegisterServices();
            RegisterGaugeTypes();
            RegisterBatchTypes();
            RegisterIndexers();
            RegisterCloudProviders();

            // The container's NavigationPage, not the container itself, becomes the root page. The
            // menu page model is resolved from the container, so its constructor dependencies come
            // from the registrations above, and it starts with a new default parameter object.
            MainPage = new FreshNavigationContainer<MainMenuPageModel, MainMenuPageModelParameter>(
                FreshIOC.Container.Resolve<MainMenuPageModel>(), ColorHelper.GaltadexOrange, new MainMenuPageModelParameter(), DefaultNavigationServiceName).NavigationPage;
        }

        /// <summary>
        /// Every service is one instance for the whole app, as those that hold state must be.
        /// </summary>
        private static void RegisterServices()
        {
            var ioc = FreshIOC.Container;
            ioc.Register<ISettingsService, SettingsService>();
            ioc.Register<IIndexingService, IndexingService>();
            ioc.Register<IModelService, ModelService>();
            ioc.Register<IUnitService, UnitService>();
            ioc.Register<IReportService, ReportService>();
            ioc.Register<IReportTemplateService, ReportTemplateService>();
            ioc.Register<ICollectTemplateService, CollectTemplateService>();
            ioc.Register<IExportService, ExportService>();
            ioc.Register<IArchiveService, ArchiveService>();
            ioc.Register<IFileOperationService, FileOperationService>();
            ioc.Register<ICloudService, CloudService>();
            ioc.Register<IGaugeTypeService, GaugeTypeService>();
            ioc.Register<IGaugeService, GaugeService>();
            // Registered as the plugin's existing instance rather than as a type, so every resolve
            // of IGeolocator returns that one object.
            ioc.Register<IGeolocator>(CrossGeolocator.Current);
            ioc.Register<ICachedGeoLocator, CachedGeoLocator>();
        }

        /// <summary>
        /// A device is opened by the first type whose name or manufacturer id matches it.
        /// </summary>
        private static void RegisterGaugeTypes()
        {
            // Resolves the gauge type service registered above; each new instance below is added
            // to that service and lives as long as it does.
            var gaugeTypes = FreshIOC.Container.Resolve<IGaugeTypeService>();
            gaugeTypes.RegisterGaugeType(new GaugeType130MK1());
            gaugeTypes.RegisterGaugeType(new GaugeType130MK2());
            gaugeTypes.RegisterGaugeType(new GaugeType224C());
            gaugeTypes.RegisterGaugeType(new GaugeType304());
            gaugeTypes.RegisterGaugeType(new GaugeType307());
            gaugeTypes.RegisterGaugeType(new GaugeType311C());
            gaugeTypes.RegisterGaugeType(new GaugeType324C());
            gaugeTypes.RegisterGaugeType(new GaugeType415C());
            gaugeTypes.RegisterGaugeType(new GaugeType456MK3());
            gaugeTypes.RegisterGaugeType(new GaugeType460());
            gaugeTypes.RegisterGaugeType(new GaugeType480());
            gaugeTypes.RegisterGaugeType(new GaugeType500());
            gaugeTypes.RegisterGaugeType(new GaugeType510());
            gaugeTypes.RegisterGaugeType(new GaugeType7410());
            gaugeTypes.RegisterGaugeType(new GaugeTypeMTG());
            gaugeTypes.RegisterGaugeType(new GaugeTypePTG());
        }

        private static void RegisterBatchTypes()
        {
            var models = FreshIOC.Container.Resolve<IModelService>();
            // Each call links a batch class, with BatchSync as its second type argument in every
            // case, to the IndexedType of its file and to a new GUI object for that batch kind.
            models.RegisterBatch<ClimateBatch, BatchSync>(IndexedType.ClimateBatchFile, new ClimateBatchGui());
            models.RegisterBatch<SurfaceProfileBatch, BatchSync>(IndexedType.SurfaceProfileBatchFile, new SurfaceProfileBatchGui());
            models.RegisterBatch<DryFilmThicknessBatch, BatchSync>(IndexedType.DryFilmThicknessBatchFile, new DryFilmThicknessBatchGui());
            models.RegisterBatch<MaterialThicknessBatch, BatchSync>(IndexedType.MaterialThicknessBatchFile, new MaterialThicknessBatchGui());
            models.RegisterBatch<AppearanceBatch, BatchSync>(IndexedType.AppearanceBatchFile, new AppearanceBatchGui());
            models.RegisterBatch<SurfaceCleanlinessBatch, BatchSync>(IndexedType.SurfaceCleanlinessBatchFile, new SurfaceCleanlinessBatchGui());
            models.RegisterBatch<AdhesionBatch, BatchSync>(IndexedType.AdhesionBatchFile, new AdhesionBatchGui());
            models.RegisterBatch<MaterialVelocityBatch, BatchSync>(IndexedType.MaterialVelocityBatchFile, new MaterialVelocityBatchGui());
            models.RegisterBatch<ConductivityBatch, BatchSync>(IndexedType.ConductivtyBatchFile, new ConductivityBatchGui());
            models.RegisterBatch<DuplexBatch, BatchSync>(IndexedType.DuplexBatchFile, new DuplexBatchGui());
            models.RegisterBatch<ConcreteMoistureBatch, BatchSync>(IndexedType.ConcreteMoistureBatchFile, new ConcreteMoistureBatchGui());
        }

        /// <summary>
        /// The batch types with no batch class registered (hardness, other, scanning) are indexed
        /// by their file alone.
        /// </summary>
        private static void RegisterIndexers()
        {
            var indexing = FreshIOC.Container.Resolve<IIndexingService>();
            // Indexers are registered as types, not instances, so the indexing service creates
            // them itself; several file kinds can map to the same type.
            indexing.RegisterIndexer(IndexedType.Project, typeof(ProjectIndexingService));
            indexing.RegisterIndexer(IndexedType.Folder, typeof(BaseFileIndexingService<FolderIndexed>));
            indexing.RegisterIndexer(IndexedType.ProjectInfoFile, typeof(ProjectInfoFileIndexingService));
            indexing.RegisterIndexer(IndexedType.CollectTemplateFile, typeof(CollectTemplateFileIndexingService));
            indexing.RegisterIndexer(IndexedType.MultiCollectTemplateFile, typeof(MultiCollectTemplateFileIndexingService));
            indexing.RegisterIndexer(IndexedType.ReportTemplateFile, typeof(ReportTemplateFileIndexingService));
            indexing.RegisterIndexer(IndexedType.MessageFile, typeof(MessageFileIndexingService));
            indexing.RegisterIndexer(IndexedType.EdfFile, typeof(EdfFileIndexingService));
            indexing.RegisterIndexer(IndexedType.PdfFile, typeof(PdfFileIndexingService));
            indexing.RegisterIndexer(IndexedType.UnknownFile, typeof(BaseFileIndexingService<BaseIndexed>));
            indexing.RegisterIndexer(IndexedType.AdhesionBatchFile, typeof(AdhesionBatchFileIndexingService));
            indexing.RegisterIndexer(IndexedType.AppearanceBatchFile, typeof(AppearanceBatchFileIndexingService));
            // Material thickness and material velocity files share one indexer type.
            indexing.RegisterIndexer(IndexedType.MaterialThicknessBatchFile, typeof(UltrasonicBatchFileIndexingService));
            indexing.RegisterIndexer(IndexedType.MaterialVelocityBatchFile, typeof(UltrasonicBatchFileIndexingService));
            // The seven batch kinds in this array share the general batch indexer.
            foreach (var type in new[] { IndexedType.ClimateBatchFile, IndexedType.SurfaceProfileBatchFile, IndexedType.DryFilmThicknessBatchFile,
                IndexedType.SurfaceCleanlinessBatchFile, IndexedType.ConductivtyBatchFile, IndexedType.DuplexBatchFile, IndexedType.ConcreteMoistureBatchFile })
            {
                indexing.RegisterIndexer(type, typeof(BatchFileIndexingService));
            }
            foreach (var type in new[] { IndexedType.HardnessBatchFile, IndexedType.OtherBatchFile, IndexedType.DryFilmThicknessScanningBatchFile })
            {
                indexing.RegisterIndexer(type, typeof(BaseFileIndexingService<BatchIndexed>));
            }
        }

        private static void RegisterCloudProviders()
        {
            var cloud = FreshIOC.Container.Resolve<ICloudService>();
            // Providers are concrete classes resolved from the container, so their constructor
            // dependencies come from the services registered above; they are added in the order
            // Google, Dropbox, FTP.
            cloud.Register(FreshIOC.Container.Resolve<GoogleCloudProvider>());
            cloud.Register(FreshIOC.Container.Resolve<DropBoxCloudProvider>());
            cloud.Register(FreshIOC.Container.Resolve<FtpCloudProvider>());
        }
    }
}
