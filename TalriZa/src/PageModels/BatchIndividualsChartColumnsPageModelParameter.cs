/*
 * Carries the batch that the individuals chart columns page model's Init reads into its _batch
 * field.
 */
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class BatchIndividualsChartColumnsPageModelParameter
    {
        #region Constructors

        public BatchIndividualsChartColumnsPageModelParameter(Batch batch)
        {
            this.Batch = batch;
        }

        #endregion

        #region Public Properties

        public Batch Batch { get;  }

        #endregion
    }
}
