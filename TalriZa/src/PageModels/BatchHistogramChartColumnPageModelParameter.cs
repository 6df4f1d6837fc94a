/*
 * Carries the batch that the histogram column page model's Init reads into its _batch field.
 */
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class BatchHistogramChartColumnPageModelParameter
    {
        #region Constructors

        public BatchHistogramChartColumnPageModelParameter(Batch batch)
        {
            Batch = batch;
        }

        #endregion


        #region Public Properties

        public Batch Batch { get;  }

        #endregion
    }
}
