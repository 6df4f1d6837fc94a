/*
 * Binds the generic statistics engine to plain batches, creating one BatchColumnStatistics per
 * column for the batch given to the constructor.
 */
namespace TalriZa.Model
{
	public class BaseBatchStatistics : BatchStatistics<Batch, BatchColumnStatistics>, IBatchStatistics
		// a snapshot of the batch statistics, updateable
	{
		public BaseBatchStatistics(Batch batch) : base(batch)
		{
		}


		protected override BatchColumnStatistics NewBatchColumnStatistics(int column)
		{
			return new BatchColumnStatistics(Batch, column);
		}
	}
}
