/*
 * Carries one set of values measured by the 130MK1 gauge, plus an optional position. It turns the
 * values into display items for each batch column, and saves them only into surface cleanliness
 * batches.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services;

public class Gauge130MK1LiveReading : ILiveReadingMessageParams
{
    public Gauge130MK1LiveReading(DateTime measuredTime, double[] values, bool isPreview)
    {
        MeasuredTime = measuredTime;
        IsPreview = isPreview;
        Values = values;
    }

    public bool IsPreview { get; }
    public DateTime MeasuredTime { get; }
    public double[] Values { get; }
    /// <summary>
    /// Position stays NaN until SetPosition is called, and SaveToBatch passes those NaN values on
    /// if it never is.
    /// </summary>
    public double Latitude { get; private set; } = double.NaN;
    public double Longitude { get; private set; } = double.NaN;

    public IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch)
    {
        // The array is sized by Values, while the loop walks the batch's columns and column i
        // reads Values[i]; with 3 values and 3 columns, items 0 to 2 are filled.
        var readings = new LiveReadingItem[Values.Length];
        for (var i = 0; i < batch.ColumnCount; i++)
        {
            var column = batch.GetColumn(i);
            var baseUnits = column.GetUnits();
            readings[i] = new LiveReadingItem(i, column.Name, baseUnits.ToDisplayString(Values[i]),
                baseUnits.ToDisplayStringWithUnit(Values[i]), batch.OutsideLimitForHighlight(i, Values[i]).ToReadingStatus());
        }

        return readings;
    }

    public int SaveToBatch(Batch batch, int readingNumber = -1)
    {
        if (batch is SurfaceCleanlinessBatch surfaceCleanlinessBatch)
        {
            var reading = surfaceCleanlinessBatch.AddReading(MeasuredTime, Values,
                BatchReadingFlags.IncludeInStats, Longitude, Latitude, "", readingNumber, true);
            surfaceCleanlinessBatch.UpdateColumnsForReading(reading);
        }

        // The result is 0 whether or not the reading was saved, and a batch of any other type is
        // left untouched.
        return 0;
    }

    public void SetPosition(double longitude, double latitude)
    {
        Longitude = longitude;
        Latitude = latitude;
    }

    public bool SupportsBatch(Batch batch)
    {
        return batch is SurfaceCleanlinessBatch;
    }
}
