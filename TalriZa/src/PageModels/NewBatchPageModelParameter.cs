/*
 * Bundles a project, a target string and a gauge into one object for passing together. Each value
 * is get-only and fixed at construction.
 */
using TalriZa.Model;
using TalriZa.Services;

namespace TalriZa.PageModels
{
    public class NewBatchPageModelParameter
    {
        /// <summary>
        /// Arguments are stored unchecked, so null values pass through.
        /// </summary>
        public NewBatchPageModelParameter(Project project, string saveInto, IGauge gauge)
        {
            this.Project = project;
            this.SaveInto = saveInto;
            this.Gauge = gauge;
        }

        public IGauge Gauge { get; }

        public Project Project { get; }

        public string SaveInto { get; }
    }
}
