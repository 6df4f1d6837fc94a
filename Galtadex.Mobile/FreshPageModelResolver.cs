using System;
using Xamarin.Forms;

namespace Galtadex.Mobile
{
    /// <summary>
    /// Finds the page of a page model by name: XxxPageModel shows XxxPage, from the page model's
    /// assembly. A page model with no page of its own shows the page of the class it derives from.
    /// </summary>
    public static class FreshPageModelResolver
    {
        /// <summary>
        /// Creates the page, hands the page model its CoreMethods and the parameter (Init), then
        /// makes it the page's binding context.
        /// </summary>
        public static Page ResolvePageModel(FreshBasePageModelBase pageModel, object parameter, IFreshNavigationService navigationService)
        {
            var page = (Page)Activator.CreateInstance(GetPageType(pageModel.GetType()));
            pageModel.WireEvents(page);
            pageModel.CurrentPage = page;
            pageModel.CurrentNavigationService = navigationService;
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.InitWith(parameter);
            page.BindingContext = pageModel;
            return page;
        }

        public static Type GetPageType(Type pageModelType)
        {
            for (var type = pageModelType; type != null && type != typeof(FreshBasePageModelBase); type = type.BaseType)
            {
                var name = type.FullName;
                var arity = name.IndexOf('`');
                if (arity >= 0)
                {
                    name = name.Substring(0, arity);
                }
                var pageType = type.Assembly.GetType(name.Replace("PageModel", "Page"));
                if (pageType != null)
                {
                    return pageType;
                }
            }
            throw new InvalidOperationException("No page found for " + pageModelType.FullName);
        }
    }
}
