/*
 * Holds one live reading from a 130MK2 gauge: either column values or a raw profile measurement
 * array, depending on which constructor built it. GetReadings turns the column values into display
 * items, taking units, names and highlight status from the batch's columns. SaveToBatch writes
 * only to surface cleanliness or conductivity batches. A profile reading goes straight into a
 * surface cleanliness batch; for a conductivity batch it first passes through a temporary surface
 * cleanliness reading that yields one conductivity value. SetPosition must run before SaveToBatch
 * for real coordinates to be stored.
 */
using System;
using System.Collections.Generic;
using TalriZa.PageModels;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class Gauge130MK2LiveReading : ILiveReadingMessageParams
    {
        /// <summary>
        /// Builds a column-value reading; ProfileMeasurements stays null and IsProfileReading is
        /// false.
        /// </summary>
        public Gauge130MK2LiveReading(DateTime measuredTime, double[] values)
        {
            MeasuredTime = measuredTime;
            Values = values;
            IsProfileReading = false;
        }

        /// <summary>
        /// Builds a profile reading; Values stays null, and SaveToBatch takes its profile branch
        /// because IsProfileReading is true.
        /// </summary>
        public Gauge130MK2LiveReading(DateTime measuredTime, float[] profileMeasurements)
        {
            MeasuredTime = measuredTime;
            ProfileMeasurements = profileMeasurements;
            IsProfileReading = true;
        }

        public bool IsPreview
        {
            get
            {
                return false;
            }
        }

        public DateTime MeasuredTime { get; }

        public double[] Values { get; }

        public float[] ProfileMeasurements { get; }

        public bool IsProfileReading { get; }

        /// <summary>
        /// NaN until SetPosition runs, so a reading saved without a position stores NaN
        /// coordinates.
        /// </summary>
        public double Latitude { get; private set; } = Double.NaN;

        public double Longitude { get; private set; } = Double.NaN;

        public IList<LiveReadingItem> GetReadings(SystemUnits units, Batch batch)
        {
            // Slot i is filled for each batch column index i, with Values[i] as that column's
            // value in the column's base units; for example, two columns with values {1.5, 20.0}
            // give items 0 and 1.
            var readings = new LiveReadingItem[Values.Length];

            for (int i = 0; i < batch.ColumnCount; ++i)
            {
                var batchColumn = batch.GetColumn(i);
                var baseUnits = batchColumn.GetUnits();
                readings[i] =
                    new LiveReadingItem(
                            i,
                            batchColumn.Name,
                            baseUnits.ToDisplayString(Values[i]),
                            baseUnits.ToDisplayStringWithUnit(Values[i]),
                            batch.OutsideLimitForHighlight(i, Values[i]).ToReadingStatus());
            }

            return readings;
        }

        public int SaveToBatch(Batch batch, int readingNumber = -1)
        {
            // Any other batch type is left unchanged, and the method still returns 0.
            if (batch is SurfaceCleanlinessBatch || batch is ConductivityBatch)
            {
                if (IsProfileReading == true)
                {
                    if (batch is SurfaceCleanlinessBatch)
                    {
                        // The cast relies on a surface cleanliness batch allocating
                        // SurfaceCleanlinessBatchReading objects. The time is stamped from the
                        // local clock when saving, not from MeasuredTime.
                        var reading = (SurfaceCleanlinessBatchReading)batch.AllocateReading(Model.BatchReadingFlags.IncludeInStats);
                        reading.Time = DateTime.Now;
                        reading.HasTime = true;
                        reading.ExtendedReading = true;
                        reading.SetMeasurements(ProfileMeasurements);

                        batch.AddReading(reading, true);
                        // Column data is updated only after the reading has been added, so it
                        // includes this reading.
                        batch.UpdateColumnsForReading(reading);
                    }
                    else if (batch is ConductivityBatch)
                    {
                        // A surface cleanliness reading works out the conductivity from the profile measurements.
                        var reading = (SurfaceCleanlinessBatchReading)new SurfaceCleanlinessBatch(new Project("", "", true), "", batch.Units).AllocateReading(Model.BatchReadingFlags.IncludeInStats);
                        // This reading comes from a throwaway batch with an empty project that
                        // uses the target batch's units, and only its Conductivity is kept.
                        reading.ExtendedReading = true;
                        reading.SetMeasurements(ProfileMeasurements);

                        // Stored as a one-value row with the gauge's measured time and position;
                        // readingNumber is passed through unchanged, with -1 as its default.
                        var conductivityReading =
                            batch.AddReading(
                                MeasuredTime,
                                new double[] { reading.Conductivity },
                                Model.BatchReadingFlags.IncludeInStats,
                                Longitude,
                                Latitude,
                                "",
                                readingNumber,
                                true);

                        batch.UpdateColumnsForReading(conductivityReading);
                    }
                }
                else
                {
                    // The column values are stored as they are, with the measured time, the
                    // position and an empty text argument.
                    var batchReading =
                        batch.AddReading(
                            MeasuredTime,
                            Values,
                            Model.BatchReadingFlags.IncludeInStats,
                            Longitude,
                            Latitude,
                            "",
                            readingNumber,
                            true);

                    batch.UpdateColumnsForReading(batchReading);
                }
            }

            return 0;
        }

        /// <summary>
        /// Longitude comes first and latitude second, the reverse of the property order.
        /// </summary>
        public void SetPosition(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        /// <summary>
        /// The same type test decides whether SaveToBatch writes anything.
        /// </summary>
        public bool SupportsBatch(Batch batch)
        {
            return batch is SurfaceCleanlinessBatch || batch is ConductivityBatch;
        }
    }
}
