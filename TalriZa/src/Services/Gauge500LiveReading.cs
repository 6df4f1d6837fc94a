/*
 * Carries one timestamped set of gauge values, turns them into display items for a batch's
 * columns, and stores them into a dry film thickness batch, along with any position set beforehand
 * through SetPosition.
 */
using System;
using System.Collections.Generic;

using OxyPlot.Series;

using TalriZa.Model;
using TalriZa.PageModels;

namespace TalriZa.Services
{
	public class Gauge500LiveReading : ILiveReadingMessageParams
	{
		public DateTime MeasuredTime { get; }

		public double[] Values { get; }

		public Gauge500LiveReading (DateTime measuredTime, double[] values, bool isPreview)
		{
			MeasuredTime = measuredTime;
			IsPreview = isPreview;
			Values = values;
		}

		/// <summary>
		/// Stays NaN until SetPosition is called, and that value is what SaveToBatch stores.
		/// </summary>
		public double Latitude { get; private set; } = Double.NaN;

		public double Longitude { get; private set; } = Double.NaN;

		public bool IsPreview { get; }

		public IList<LiveReadingItem> GetReadings (SystemUnits units, Batch batch)
		{
			// create readings
			var readings = new LiveReadingItem[Values.Length];

			for (var i = 0; i < batch.ColumnCount; i++)
			{
				BatchColumn column = batch.GetColumn (i);
				var unit = column.GetUnits ();

				// Column i is paired with Values[i], giving its formatted text, its text with
				// unit, and a status from the batch's highlight limits.
				readings [i] = new LiveReadingItem (i, column.Name, unit.ToDisplayString (Values [i]), unit.ToDisplayStringWithUnit (Values [i]), batch.OutsideLimitForHighlight (i, Values [i]).ToReadingStatus());
			}

			return readings;
		}

		public int SaveToBatch (Batch batch, int readingNumber = -1)
		{
			// Other batch types are left unchanged, and the result is 0 either way.
			if (batch is DryFilmThicknessBatch dft)
			{
				var reading = dft.AddReading (MeasuredTime, Values, BatchReadingFlags.IncludeInStats, Longitude, Latitude, "", readingNumber, true);
				dft.UpdateColumnsForReading (reading);
			}

			return 0;
		}

		public void SetPosition (double longitude, double latitude)
		{
			Longitude = longitude;
			Latitude = latitude;
		}

		public bool SupportsBatch (Batch batch)
		{
			return batch is DryFilmThicknessBatch;
		}
	}
}
