/*
 * Declares the appearance reading type, which adds nothing to its generic reading base.
 */
using SQLitePCL.pretty;

namespace TalriZa.Model {
	public class AppearanceBatchReading : BatchReading<AppearanceBatch> {
		public AppearanceBatchReading (AppearanceBatch batch, int columnCount, BatchReadingFlags flags, int modified) : base (batch, columnCount, flags, modified) {
		}
	}
}
