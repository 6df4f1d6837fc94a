/*
 * Wraps one name string, set once in the constructor and read-only afterwards.
 */
namespace TalriZa.PageModels
{
    public class ProjectDetailsPageModelParameter
    {
        public ProjectDetailsPageModelParameter(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }
}
