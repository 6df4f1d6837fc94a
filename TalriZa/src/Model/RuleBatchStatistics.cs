namespace TalriZa.Model
{
	/// <summary>
	/// Statistics of a rule batch: each column's statistics also carry the rule checks.
	/// </summary>
	public class RuleBatchStatistics : BatchStatistics<Batch, BatchColumnStatistics>, IBatchStatistics
	{
		public RuleBatchStatistics(RuleBatch batch) : base(batch)
		{
		}

		protected override BatchColumnStatistics NewBatchColumnStatistics(int column)
		{
			return new RuleBatchColumnStatistics(Batch, column);
		}
	}
}
