using System;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// One live reading of an STM456-family gauge for batches of type T: a 456MK3 live reading
    /// whose calibration, when given, is recorded on a thickness batch with its first reading.
    /// </summary>
    public class GaugeSTM456LiveReading<T> : Gauge456MK3LiveReading<T>
        where T : Batch
    {
        public GaugeSTM456LiveReading(DateTime measuredTime, double[] values, string side, BaseUnit unit, bool isPreview, ThicknessBatch.CalibrationInfo? calibration)
            : base(measuredTime, values, side, unit, isPreview)
        {
            Calibration = calibration;
        }

        public ThicknessBatch.CalibrationInfo? Calibration { get; }

        public override int SaveToBatch(Batch batch, int readingNumber = -1)
        {
            var next = base.SaveToBatch(batch, readingNumber);

            if (SupportsBatch(batch) && Calibration.HasValue && batch is ThicknessBatch thicknessBatch && thicknessBatch.RowCount == 1)
            {
                thicknessBatch.CalibrationInfoSide0 = Calibration.Value;
            }

            return next;
        }
    }
}
