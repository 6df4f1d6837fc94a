using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class ProjectsPage
    {
        /// <summary>
        /// The project rows (ProjectCellTemplate in ProjectsPage.cs): the list and the page are
        /// where a row finds the list (for the page model's commands) and the converters.
        /// </summary>
        private DataTemplate CreateProjectCellTemplate()
        {
            return new DataTemplate(() => new ProjectCellTemplate { root = this, parentValues = new object[] { ListView, this } }.LoadDataTemplate());
        }
    }
}
