using Xamarin.Forms;

namespace Galtadex.Mobile
{
    /// <summary>
    /// A navigation stack whose root is a set of tabs, one page model each, all given the same
    /// parameter. The root page model gives the tabs their title and takes the back button; the tab
    /// that is chosen is shown and told, as any page, that it appears.
    /// </summary>
    public class FreshTabNavigationContainer<TRootPageModel, TParameter> : FreshNavigationContainerBase
        where TRootPageModel : FreshBasePageModel<TParameter>
    {
        public FreshTabNavigationContainer(TRootPageModel root, FreshBasePageModel<TParameter>[] tabs, int selectedIndex, Color barColor, TParameter parameter, string name)
            : base(CreateTabs(root, tabs, selectedIndex, parameter), barColor, name)
        {
            foreach (var tab in tabs)
            {
                tab.CurrentNavigationService = this;
            }
        }

        private static TabbedPage CreateTabs(TRootPageModel root, FreshBasePageModel<TParameter>[] tabs, int selectedIndex, TParameter parameter)
        {
            var rootPage = FreshPageModelResolver.ResolvePageModel(root, parameter, null);
            var tabbedPage = new RootTabbedPage(rootPage) { BarBackgroundColor = Color.White };
            foreach (var tab in tabs)
            {
                tabbedPage.Children.Add(FreshPageModelResolver.ResolvePageModel(tab, parameter, null));
            }
            tabbedPage.CurrentPage = tabbedPage.Children[selectedIndex];
            return tabbedPage;
        }

        /// <summary>
        /// Stands for the root page model's page, whose title, toolbar and back button it shows.
        /// </summary>
        private class RootTabbedPage : TabbedPage
        {
            private readonly Page _rootPage;
            private Page _shownTab;
            private bool _isShown;

            public RootTabbedPage(Page rootPage)
            {
                _rootPage = rootPage;
                BindingContext = rootPage.BindingContext;
                SetBinding(TitleProperty, new Binding(nameof(Title), source: rootPage));
                foreach (var item in rootPage.ToolbarItems)
                {
                    ToolbarItems.Add(item);
                }
                ((FreshBasePageModelBase)BindingContext).CurrentPage = this;
                CurrentPageChanged += (s, e) =>
                {
                    if (_isShown)
                    {
                        _shownTab?.SendDisappearing();
                        _shownTab = CurrentPage;
                        _shownTab.SendAppearing();
                    }
                };
            }

            protected override bool OnBackButtonPressed()
            {
                return _rootPage.SendBackButtonPressed() || base.OnBackButtonPressed();
            }

            protected override void OnAppearing()
            {
                _isShown = true;
                _shownTab = CurrentPage;
                _rootPage.SendAppearing();
                base.OnAppearing();
            }

            protected override void OnDisappearing()
            {
                _isShown = false;
                _rootPage.SendDisappearing();
                base.OnDisappearing();
            }
        }
    }
}
