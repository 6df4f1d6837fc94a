using System;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.PageModels;
using Xamarin.Forms;
using Xunit;

namespace TalriZa.Tests
{
    public class PageTests
    {
        /// <summary>
        /// Every page model of the app finds its page by name and the page builds; those whose
        /// parameter needs nothing are opened on it as the navigation does.
        /// </summary>
        [Fact]
        public Task EveryPageModelHasAPageThatBuilds() => MainThread.Run(() =>
        {
            var pageModels = typeof(MainMenuPageModel).Assembly.GetTypes()
                .Where(t => typeof(FreshBasePageModelBase).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
            var missing = pageModels.Where(t => FreshPageModelResolver.GetPageType(t) == null).Select(t => t.Name).ToList();
            Assert.Empty(missing);

            foreach (var pageModelType in pageModels)
            {
                var baseType = pageModelType;
                while (!(baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(FreshBasePageModel<>)))
                    baseType = baseType.BaseType;
                var parameterType = baseType.GetGenericArguments()[0];
                if (parameterType.GetConstructor(Type.EmptyTypes) != null)
                {
                    var page = FreshPageModelResolver.ResolvePageModel((FreshBasePageModelBase)FreshIOC.Container.Resolve(pageModelType), Activator.CreateInstance(parameterType), null);
                    Assert.Same(page.BindingContext.GetType(), pageModelType);
                }
                else
                {
                    Activator.CreateInstance(FreshPageModelResolver.GetPageType(pageModelType));
                }
            }
        });

        [Fact]
        public Task PageButtonRunsItsPageModelsCommand() => MainThread.Run(async () =>
        {
            var menu = (Page)((NavigationPage)Application.Current.MainPage).RootPage;
            var settingsButton = menu.LogicalChildren.SelectMany(Descendants).OfType<MycoImageButton>()
                .Single(b => (b.Source as FileImageSource)?.File == "settings.png");

            settingsButton.Command.Execute(null);
            await AppHost.Top<SettingsPageModel>();
            await AppHost.Home();
        });

        /// <summary>
        /// The menu's rows are made from its items by the page's template, and a row's button hands
        /// its item to the page model, which opens that item's page.
        /// </summary>
        [Fact]
        public Task MenuRowOpensItsItemsPage() => MainThread.Run(async () =>
        {
            var menu = (Page)((NavigationPage)Application.Current.MainPage).RootPage;
            var projects = menu.LogicalChildren.SelectMany(Descendants).OfType<MycoLabelButton>()
                .Single(b => b.Text == TalriZa.Portable.AppResources.Projects);

            projects.Command.Execute(projects.CommandParameter);
            await AppHost.Top<ProjectsPageModel>();
            await AppHost.Home();
        });

        private static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }
}
