/*
 * Runs project-level flows through the app's pages. It opens a project's measurements in download
 * mode, shows the projects help guide, creates folders, attaches a library document twice, writes
 * a message and stores the sync interval. The Project helper creates a project through
 * IModelService and reindexes Data so the pages list it. Each test starts from the main menu
 * inside MainThread.Run, reaches pages by pushing page models or running commands, waits with
 * AppHost.Top and AppHost.Until, and goes back home.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// Projects, sections, folders, messages and settings pages, opened as the menus open them.
    /// </summary>
    public class ProjectTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// Reindexing right after creating the project lets pages that read the index find it.
        /// </summary>
        private static Project Project(string name)
        {
            var project = Service<IModelService>().GetProject(name);
            Service<IIndexingService>().UpdateFolder("Data", true);
            return project;
        }

        [Fact]
        public Task ProjectsInDownloadModeLeadToAProjectsMeasurements() => MainThread.Run(async () =>
        {
            Project("Survey");
            await AppHost.MainMenu.CoreMethods.PushPageModel<ProjectsPageModel, ProjectsPageModelParameter>(
                new ProjectsPageModelParameter(FileAction.Download, ProjectSections.All), true);

            var projects = await AppHost.Top<ProjectsPageModel>();
            // The list is filled after the page opens, so the test waits for the project to
            // appear.
            await AppHost.Until(() => projects.Projects.Any(x => x.Text == "Survey"));
            await AppHost.Run(projects.ProjectItemSelectedCommand, projects.Projects.Single(x => x.Text == "Survey"));
            var sections = await AppHost.Top<ProjectSectionsPageModel>();
            // Picking the Measurements section opens a batches page whose title is that section's
            // text.
            await AppHost.Run(sections.SectionItemSelectedCommand, sections.Sections.First(x => x.Section == ProjectSections.Measurements));

            Assert.Equal(TalriZa.Portable.AppResources.Measurements, (await AppHost.Top<BatchesPageModel>()).Title);
            await AppHost.Home();
        });

        /// <summary>
        /// Projects help switched on in Settings: the projects page shows its guide, which a tap closes, and
        /// Settings then shows the help off.
        /// </summary>
        [Fact]
        public Task ProjectsHelpShowsItsGuideOnceOverTheProjectsPage() => MainThread.Run(async () =>
        {
            await AppHost.Run(((MainMenuPageModel)AppHost.MainMenu).SettingsCommand);
            var settings = await AppHost.Top<SettingsPageModel>();
            // The setting is turned on through the settings page model and only then is the
            // projects page opened.
            settings.ShowProjectsScreenHelp = true;
            await AppHost.Home();
            await AppHost.MainMenu.CoreMethods.PushPageModel<ProjectsPageModel, ProjectsPageModelParameter>(
                new ProjectsPageModelParameter(FileAction.None, ProjectSections.All), true);

            // Closing the guide must leave the projects page on top and switch the setting off, so
            // the guide shows once.
            await AppHost.Run((await AppHost.Top<ProjectsGuidePageModel>()).ClosePopup);
            await AppHost.Top<ProjectsPageModel>();
            Assert.False(settings.ShowProjectsScreenHelp);
            await AppHost.Home();
        });

        [Fact]
        public Task NewFolderIsCreatedAndListedAndAnEmptyOrTakenNameIsRefused() => MainThread.Run(async () =>
        {
            var project = Project("Folders");
            var folder = Path.Combine("Data", "Folders");
            await AppHost.MainMenu.CoreMethods.PushPageModel<FolderDetailsPageModel, FolderDetailsPageModelParameter>(
                new FolderDetailsPageModelParameter(folder), true);
            var details = await AppHost.Top<FolderDetailsPageModel>();

            // A name of a single space counts as invalid and keeps Done disabled.
            details.FolderName = " ";
            Assert.True(details.FolderNameInvalid);
            Assert.False(details.DoneCommand.CanExecute(null));
            details.FolderName = "Hull";
            await AppHost.Run(details.DoneCommand);
            // The new folder appears in the index as a Folder entry directly under the project's
            // folder.
            Assert.Contains(Service<IIndexingService>().GetIndexed(folder), x => x.FilePath == Path.Combine(folder, "Hull") && x.IndexedType == IndexedType.Folder);

            await AppHost.MainMenu.CoreMethods.PushPageModel<FolderDetailsPageModel, FolderDetailsPageModelParameter>(
                new FolderDetailsPageModelParameter(folder), true);
            details = await AppHost.Top<FolderDetailsPageModel>();
            // The same name is refused now that Hull exists.
            details.FolderName = "Hull";
            Assert.True(details.FolderNameInvalid);
            await AppHost.Home();
        });

        /// <summary>
        /// A library document attached in a project's documents (+, import document, the document picked) is copied
        /// there, and the add popup is closed over the project's documents; attached again, it is copied under the
        /// next numbered name.
        /// </summary>
        [Fact]
        public Task DocumentAttachedThroughTheAddPopupEndsWithThePopupClosed() => MainThread.Run(async () =>
        {
            var project = Project("Attached");
            var root = Service<IIndexingService>().IndexedRoot;
            var pdf = new PdfSharp.Pdf.PdfDocument();
            pdf.AddPage();
            // The PDF is put in the root Documents library, and that folder is reindexed so the
            // file picker can list it.
            pdf.Save(Path.Combine(root, "Documents", "Guide.pdf"));
            Service<IIndexingService>().UpdateFolder("Documents", true);
            await AppHost.MainMenu.CoreMethods.PushPageModel<BatchesPageModel, BatchesPageModelParameter>(
                new BatchesPageModelParameter(project, "Documents"), true);
            var documents = await AppHost.Top<BatchesPageModel>();

            // Two rounds, each opening the add popup from New, choosing import document and
            // picking Guide.pdf. After each round the same documents page must be on top, with the
            // popup gone.
            for (var i = 0; i < 2; i++)
            {
                await AppHost.Run(documents.NewCommand);
                await AppHost.Run((await AppHost.Top<GaugePopupPageModel>()).ImportDocumentCommand);
                var files = await AppHost.Top<FilesPageModel>();
                await AppHost.Until(() => files.FlatFiles.Any(x => x.IndexedRelativePath.EndsWith("Guide.pdf")));
                await AppHost.Run(files.FileItemSelectedCommand, files.FlatFiles.Single(x => x.IndexedRelativePath.EndsWith("Guide.pdf")));
                Assert.Same(documents, await AppHost.Top<BatchesPageModel>());
            }

            Assert.True(File.Exists(Path.Combine(root, "Data", "Attached", "Documents", "Guide.pdf")));
            // The second attach does not overwrite the first copy; it gets the numbered name Guide
            // (2).pdf beside it.
            Assert.True(File.Exists(Path.Combine(root, "Data", "Attached", "Documents", "Guide (2).pdf")));
            await AppHost.Home();
        });

        [Fact]
        public Task MessageWrittenOnItsPageReadsBackFromTheProject() => MainThread.Run(async () =>
        {
            var project = Project("Notes");
            await AppHost.MainMenu.CoreMethods.PushPageModel<MessageDetailsPageModel, MessageDetailsPageModelParameter>(
                new MessageDetailsPageModelParameter(project, ""), true);
            var details = await AppHost.Top<MessageDetailsPageModel>();

            details.MessageName = "Site visit";
            // A new message item is opened after the name is set. Its text is typed on the item
            // page, and Done on the item and then Done on the details save the message.
            details.NewMessageCommand.Execute(null);
            var item = await AppHost.Top<MessageItemPageModel>();
            item.Text = "Primer checked";
            await AppHost.Run(item.DoneCommand);
            await AppHost.Run(details.DoneCommand);
            // The test waits until the message exists rather than reading it back straight after
            // the command.
            await AppHost.Until(() => Service<IModelService>().MessageExists(project, "Site visit"));

            // The stored file name is the message name plus the message file type's extension.
            var message = Service<IModelService>().GetMessage(project, "Site visit" + IndexedType.MessageFile.GetInfo().Extension);
            // The one header must hold the text typed on the item page.
            Assert.Equal(new[] { "Primer checked" }, message.GetHeaders().Values.Select(x => x.Value));
            await AppHost.Home();
        });

        [Fact]
        public Task ChosenSyncIntervalIsStored() => MainThread.Run(async () =>
        {
            await AppHost.MainMenu.CoreMethods.PushPageModel<CloudSynchronizePageModel, CloudSynchronizePageModelParameter>(new CloudSynchronizePageModelParameter(), true);
            var page = await AppHost.Top<CloudSynchronizePageModel>();

            // The 15-minute entry is chosen, and the short delay leaves time for the setting to be
            // stored before the page is left.
            page.SelectedItem = page.Times.Single(x => x.Value == 15);
            await Task.Delay(200);
            await AppHost.Home();

            // The chosen value is read back from the settings service after the page is closed.
            Assert.Equal(15, Service<ISettingsService>().CloudSyncMinutes);
        });
    }
}
