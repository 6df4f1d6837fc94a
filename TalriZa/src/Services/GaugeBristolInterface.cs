/*
 * Reads batches, collect layouts, gauge identity and live readings from a gauge over a Bluetooth
 * session and turns them into the application's batch model. A DoverGauge built around the session
 * carries every exchange. Batches, identity and live readings arrive as JSON and are deserialized
 * with invariant culture into the nested Galtadex classes. A collect arrives as a binary block
 * that GetMultiCollect parses into areas, reading positions and one stacked JPEG.
 * GetDryFilmThicknessBatch and GetDuplexBatch fill a caller-supplied batch in a fixed order: date,
 * limits, sides and calibration, calibration history, probe, collect layout, then readings with
 * their sub-batch grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;
using TalriZa.Model;
using Newtonsoft.Json;
using System.Threading;
using TalriZa.Helpers;
using System.Text;
using TalriZa.Extensions;
using SkiaSharp;

namespace TalriZa.Services
{
    public class GaugeBristolInterface : IDisposable
    {
        private const int CancelCommsTimeout = 3000; //3 sec

        /// <summary>
        /// Every gauge exchange goes through this one DoverGauge, created in the constructor from
        /// the session and never replaced.
        /// </summary>
        private DoverGauge _comms;
        private bool _disposed;

        /// <summary>
        /// Sentinel collect id: a batch whose CollectId equals this value gets no collect loaded or
        /// downloaded.
        /// </summary>
        private const uint InvalidCollectId = 0xFFFFFFFF;

        /// <summary>
        /// Supplies the locally stored collect templates that are tried before a collect is
        /// downloaded from the gauge.
        /// </summary>
        private ICollectTemplateService _collectTemplateService;
        /// <summary>
        /// A calibration whose ProbeCalibrationIndex equals this value is recorded as a factory
        /// calibration (IsFactory true) on both sides.
        /// </summary>
        public const int FactoryProbeCalibrationIndex = 0;

        /// <summary>
        /// Per-image header of a downloaded collect, filled from one 24-byte record: two 32-bit
        /// offsets and lengths, plus 16-bit widths and heights widened to uint.
        /// </summary>
        private struct BristolCollectImageInfo
        {
            public uint currentImageOffset;
            /// <summary>
            /// Byte count of the image block, including its 1024-byte palette of 256 four-byte
            /// entries; GetMultiCollect reads length minus 1024 bytes of image data after that
            /// palette.
            /// </summary>
            public uint processedImageLength;
            public uint processedImageWidth;
            public uint processedImageHeight;

            public uint thumbImageOffset;
            /// <summary>
            /// Same layout as processedImageLength: a 1024-byte palette followed by length minus
            /// 1024 bytes of thumbnail data.
            /// </summary>
            public uint processedThumbLength;
            public uint processedThumbWidth;
            public uint processedThumbHeight;
        }

        public GaugeBristolInterface(IBluetoothSession session, ICollectTemplateService collectTemplateService)
        {
            _comms = new DoverGauge(session);

            _collectTemplateService = collectTemplateService;
        }

        /// <summary>
        /// Finalizer path: calls Dispose(false), which only sets the disposed flag.
        /// </summary>
        ~GaugeBristolInterface()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Suppresses the finalizer after Dispose(true), so Dispose(bool) runs once per instance
        /// through this path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes through to the DoverGauge; LeaveBatching is the matching call and adds a pause
        /// afterwards.
        /// </summary>
        public void EnterBatching()
        {
            _comms.EnterBatching();
        }

        /// <summary>
        /// Parses the gauge timestamp pattern exactly with invariant culture. A null string, dashes
        /// in place of slashes, or missing seconds all make TryParseExact fail, and the caller's
        /// default is returned.
        /// </summary>
        public DateTime StringToDateTime(string timestmap, DateTime defaultValue)
        {
            DateTime returnValue;
            if (DateTime.TryParseExact(timestmap, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out returnValue))
            {
                return returnValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// Downloads one collect and decodes its binary layout: a 32-byte ASCII name, the image and
        /// reading counts, one skipped 16-bit field, a header per image, six bytes per reading,
        /// then per image a palette, image data, a second palette and thumbnail data. The images
        /// are stacked top to bottom into one bitmap, and areas and readings are stored as
        /// fractions of that bitmap and of each image.
        /// </summary>
        private MultiCollect GetMultiCollect(uint collectId)
        {
            byte[] data = _comms.GetCollect(collectId);

            var multiCollect = new MultiCollect();
            // Each decoded collect gets a fresh Guid, so downloading the same collect twice yields
            // two distinct ids.
            multiCollect.Guid = Guid.NewGuid().ToString();

            using (MemoryStream ms = new MemoryStream(data))
            {
                using(BinaryReader br = new BinaryReader(ms))
                {
                    // The name field is fixed at 32 bytes; trailing NUL padding is trimmed off.
                    multiCollect.Name = ASCIIEncoding.ASCII.GetString(br.ReadBytes(32)).Trim('\0');
                    ushort numberOfImages = br.ReadUInt16();
                    ushort totalReadings = br.ReadUInt16();
                    // This 16-bit field is read only to keep the stream aligned with the image
                    // headers that follow.
                    br.ReadUInt16();
                    BristolCollectImageInfo[] imageInfo = new BristolCollectImageInfo[numberOfImages];
                    for (int i = 0; i < numberOfImages; i++)
                    {
                        imageInfo[i].currentImageOffset = br.ReadUInt32();
                        imageInfo[i].processedImageLength = br.ReadUInt32();
                        imageInfo[i].processedImageWidth = br.ReadUInt16(); 
                        imageInfo[i].processedImageHeight = br.ReadUInt16();
                        imageInfo[i].thumbImageOffset = br.ReadUInt32();
                        imageInfo[i].processedThumbLength = br.ReadUInt32();
                        imageInfo[i].processedThumbWidth = br.ReadUInt16();
                        imageInfo[i].processedThumbHeight = br.ReadUInt16();
                    }

                    // Checked after the header loop, which runs zero times on an empty collect,
                    // and before Max below, which would throw on an empty array.
                    if (numberOfImages == 0)
                    {
                        throw new InvalidDataException("Collect contains no images.");
                    }

                    // Images are stacked vertically, so the canvas is as wide as the widest image
                    // and as tall as all heights summed.
                    long totalWidth = imageInfo.Max(x => (long)x.processedImageWidth);
                    long totalHeight = imageInfo.Sum(x => x.processedImageHeight);
                    // The bitmap needs four bytes per pixel. For example, a width of 1000 with
                    // heights summing to 600000 gives 2.4 billion bytes, which is above
                    // int.MaxValue, so the collect is rejected before any allocation.
                    if (totalWidth * totalHeight * 4 > int.MaxValue)
                    {
                        throw new InvalidDataException("Collect image dimensions are out of range.");
                    }

                    //create bitmap of imagesize
                    var totalImage = new SKBitmap((int)totalWidth, (int)totalHeight);

                    // Running top edge of each area as a fraction of the total height. For images
                    // of 400x300 and 200x100 on a 400x400 canvas, area 0 gets Y 0, width 1.0 and
                    // height 0.75; area 1 gets Y 0.75, width 0.5 and height 0.25.
                    float offset = 0;
                    for (int i = 0; i < numberOfImages; i++)
                    {
                        //record area
                        var area = new MultiCollectArea();
                        area.X = 0;
                        area.Y = offset;
                        area.Width = (float)imageInfo[i].processedImageWidth / totalImage.Width;
                        area.Height = (float)imageInfo[i].processedImageHeight / totalImage.Height;
                        multiCollect.Areas.Add(area);

                        offset += (float)imageInfo[i].processedImageHeight / totalImage.Height;
                    }


                    // Reading records follow directly after the image headers, so this loop must
                    // run before the palettes and image data are read.
                    for (int i = 0; i < totalReadings; i++)
                    {
                        ushort imageIndex = br.ReadUInt16();
                        short x = br.ReadInt16();
                        short y = br.ReadInt16();

                        // The index selects an entry in both the Areas list and imageInfo, so an
                        // out-of-range value is rejected before either is indexed.
                        if (imageIndex >= numberOfImages)
                        {
                            throw new InvalidDataException("Collect reading refers to an unknown image.");
                        }

                        // Positions become fractions of their own image, not of the canvas; x of
                        // 200 on a 400-wide image gives X 0.5.
                        multiCollect.Areas[imageIndex].Readings.Add(new MultiCollectReading() { Placed = true, X = (x / (float)imageInfo[imageIndex].processedImageWidth), Y = (y / (float)imageInfo[imageIndex].processedImageHeight) });
                    }

                    //get actual image
                    using (SKCanvas cc = new SKCanvas(totalImage))
                    {
                        int offsetY = 0;
                        // Images narrower than the canvas leave a white strip on their right,
                        // because only their own width is drawn.
                        cc.Clear(SKColors.White);

                        for (int i = 0; i < numberOfImages; i++)
                        {
                            // The 256 four-byte entries make up the 1024 bytes that the length
                            // check below subtracts.
                            uint[] imagePalette = new uint[256];
                            for (int a = 0; a < 256; a++)
                            {
                                imagePalette[a] = br.ReadUInt32();
                            }

                            // The first test keeps the unsigned subtraction from wrapping below
                            // zero; the second keeps the read within the bytes left in the stream,
                            // which also bounds the int cast that follows.
                            if (imageInfo[i].processedImageLength < 1024 || imageInfo[i].processedImageLength - 1024 > ms.Length - ms.Position)
                            {
                                throw new InvalidDataException("Collect image length is out of range.");
                            }

                            byte[] jpegData = br.ReadBytes((int)imageInfo[i].processedImageLength - 1024);

                            // The thumbnail palette and data are read so that the stream reaches
                            // the next image's palette; only the full-size image is decoded and
                            // drawn.
                            uint[] thumbPalette = new uint[256];
                            for (int a = 0; a < 256; a++)
                            {
                                thumbPalette[a] = br.ReadUInt32();
                            }

                            if (imageInfo[i].processedThumbLength < 1024 || imageInfo[i].processedThumbLength - 1024 > ms.Length - ms.Position)
                            {
                                throw new InvalidDataException("Collect thumbnail length is out of range.");
                            }

                            byte[] jpegDataThumb = br.ReadBytes((int)imageInfo[i].processedThumbLength - 1024);

                            var bitmap = ImageHelper.DecompressImageToJpeg(jpegData, imagePalette, (int)imageInfo[i].processedImageWidth, (int)imageInfo[i].processedImageHeight);
                            cc.DrawBitmap(bitmap, 0, offsetY);
                            // Moves down by this image's pixel height, matching the fractional
                            // offsets recorded for the areas above.
                            offsetY += (int)imageInfo[i].processedImageHeight;
                        }
                    }

                    //save image
                    using (var stream = new MemoryStream())
                    {
                        // The stacked bitmap is encoded once as JPEG at quality 90, and the bytes
                        // are kept on the collect.
                        var flippedBitmap = SKImage.FromBitmap(totalImage);
                        flippedBitmap.Encode(SKEncodedImageFormat.Jpeg, 90).SaveTo(stream);
                        multiCollect.Image = stream.ToArray();
                    }
                }

            }

            return multiCollect;
        }

        /// <summary>
        /// Downloads batch id as JSON and fills the caller's thickness batch. The steps run in
        /// order: creation date, limits on the THICKNESS column, side types and calibration from
        /// the last calibration, per-calibration history, probe details, collect layout, and then
        /// the readings. The layout has to be set before the readings are added, because the
        /// sub-batch grouping uses MultiCollectCount.
        /// </summary>
        public void GetDryFilmThicknessBatch(uint id, DryFilmThicknessBatch batch)
        {
            string stringBatch = _comms.GetBatch(id);

            // Taken once so that every timestamp that fails to parse falls back to the same
            // moment.
            DateTime now = DateTime.Now;

            var gaugeBatch = JsonConvert.DeserializeObject<GaltadexBristolGaugeBatchItem>(stringBatch, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
            batch.CreatedDate = StringToDateTime(gaugeBatch.Timestamp, now);

            // Gauge limit values are divided by ten before they are stored, so 1234 becomes 123.4.
            // A limit absent from the JSON keeps the default object built by
            // GaltadexBristolGaugeLimitsItem, which is disabled with value 0.
            batch.SetLimitEnabled(batch.IndexOfDataColumn("THICKNESS"), "Nominal", gaugeBatch.CTLimit.Nominal.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("THICKNESS"), "Nominal", gaugeBatch.CTLimit.Nominal.Value / 10.0);
            batch.SetLimitEnabled(batch.IndexOfDataColumn("THICKNESS"), "LowLimit", gaugeBatch.CTLimit.Low.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("THICKNESS"), "LowLimit", gaugeBatch.CTLimit.Low.Value / 10.0);
            batch.SetLimitEnabled(batch.IndexOfDataColumn("THICKNESS"), "HighLimit", gaugeBatch.CTLimit.High.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("THICKNESS"), "HighLimit", gaugeBatch.CTLimit.High.Value / 10.0);

            // The last entry of Calibrations is treated as the calibration currently in force.
            GaltadexBristolCalibrationItem calItem = gaugeBatch.Calibrations.Last();

            // A probe with fewer sides gets an empty side type for each side it lacks.
            batch.SetSideType(0, calItem.ProbeSideCount >= 1 ? calItem.Sides[0].Id : "");
            batch.SetSideType(1, calItem.ProbeSideCount >= 2 ? calItem.Sides[1].Id : "");

            ThicknessBatch.CalibrationInfo c1 = default(ThicknessBatch.CalibrationInfo);
            ThicknessBatch.CalibrationInfo c2 = default(ThicknessBatch.CalibrationInfo);

            c1.Enabled = calItem.ProbeSideCount >= 1;
            c1.CalibrationType = ThicknessBatchCalibrationType.Electromagnetic;
            c1.Material = calItem.Sides[0].Id;
            c1.IsFactory = calItem.ProbeCalibrationIndex == FactoryProbeCalibrationIndex;
            c1.Date = StringToDateTime(calItem.Sides[0].Timestamp, now);
            c1.ThickFoil = calItem.Sides[0].TopThickness / 10.0;
            c1.ThinFoil = calItem.Sides[0].BottomThickess / 10.0;
            // Side 1 stays at its default date and foil values unless the probe reports at least
            // two sides.
            c2.Enabled = calItem.ProbeSideCount >= 2;
            c2.CalibrationType = ThicknessBatchCalibrationType.Electromagnetic;
            c2.Material = calItem.ProbeSideCount >= 2 ? calItem.Sides[1].Id : "";
            c2.IsFactory = calItem.ProbeCalibrationIndex == FactoryProbeCalibrationIndex;
            if (calItem.ProbeSideCount >= 2)
            {
                c2.Date = StringToDateTime(calItem.Sides[1].Timestamp, now);
                c2.ThickFoil = calItem.Sides[1].TopThickness / 10.0;
                c2.ThinFoil = calItem.Sides[1].BottomThickess / 10.0;
            }

            batch.CalibrationMethod = ThicknessBatchCalibrationMethods.TwoPoint;

            batch.CalibrationInfoSide0 = c1;
            batch.CalibrationInfoSide1 = c2;

            // Each calibration covers the readings from its own ReadingFrom plus one up to the
            // next calibration's ReadingFrom. The last one runs up to NumberOfReadings. For
            // example, ReadingFrom values 0, 5 and 12 with 20 readings give ranges 1–5, 6–12 and
            // 13–20.
            ThicknessBatch.CalibrationHistoryInfo[] history = new ThicknessBatch.CalibrationHistoryInfo[gaugeBatch.Calibrations.Length];
            for (int i = 0; i < gaugeBatch.Calibrations.Length; i++)
            {
                if (i > 0)
                {
                    // Overwrites the provisional NumberOfReadings end set for the previous entry
                    // on the iteration before.
                    history[i - 1].ReadingTo = gaugeBatch.Calibrations[i].ReadingFrom;
                }

                history[i] = new ThicknessBatch.CalibrationHistoryInfo();
                history[i].ReadingFrom = gaugeBatch.Calibrations[i].ReadingFrom + 1;
                history[i].ReadingTo = gaugeBatch.NumberOfReadings;
                history[i].SideInfo = new ThicknessBatch.CalibrationHistorySideInfo[gaugeBatch.Calibrations[i].ProbeSideCount];

                for (int j = 0; j < gaugeBatch.Calibrations[i].ProbeSideCount; j++)
                {
                    history[i].SideInfo[j].Date = StringToDateTime(gaugeBatch.Calibrations[i].Sides[j].Timestamp, now);
                    history[i].SideInfo[j].ThinFoil = gaugeBatch.Calibrations[i].Sides[j].BottomThickess / 10.0;
                    history[i].SideInfo[j].ThickFoil = gaugeBatch.Calibrations[i].Sides[j].TopThickness / 10.0;
                }
            }
            batch.CalibrationHistory = history;

            batch.ProbeId = gaugeBatch.Calibration.ProbeSerial;
            batch.ProbeType = gaugeBatch.Calibration.ProbeType;

            // When a collect is linked, any earlier collect state and layout on the batch are
            // cleared, so the layout below comes only from a local template or a fresh download.
            if (gaugeBatch.CollectId != InvalidCollectId) //load collect 
            {
                batch.CollectState = null;
                batch.MultiCollect = null;

                var collects = _collectTemplateService.GetCollects();

                //if it has name then can load from our side instead of downloading
                if(!string.IsNullOrEmpty(gaugeBatch.CollectName))
                {
                    // The first local template whose name starts with the gauge's collect name is
                    // chosen. It is used only if its reading count equals the batch's FixedSize;
                    // otherwise the collect is downloaded.
                    var templateData = collects.FirstOrDefault(x => x.Name.StartsWith(gaugeBatch.CollectName));
                    if(templateData != null)
                    {
                        var layout = _collectTemplateService.GetMultiCollectLayout(templateData.FilePath);
                        if (layout.TotalReadingCount == gaugeBatch.FixedSize)
                        {
                            batch.MultiCollect = layout;
                        }
                    }
                }

                if (batch.MultiCollect == null)
                {
                    batch.MultiCollect = GetMultiCollect(gaugeBatch.CollectId);
                }
            }

            // Readings whose timestamp does not match the gauge pattern are skipped entirely.
            // Missing mean, minimum or maximum values are stored as NaN. Untagged readings are
            // still added, but carry the GaugeExcluded flag.
            foreach (var item in gaugeBatch.Readings)
            {
                if (DateTime.TryParseExact(item.Data.Timestamp, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
                {
                    var reading = batch.AddReading(dateTime, new double[]{
                        item.Data.CTMean.HasValue ? item.Data.CTMean.Value / 10.0 : double.NaN,
                        item.Data.CTMinimum.HasValue ? item.Data.CTMinimum.Value / 10.0 : double.NaN,
                        item.Data.CTMaximum.HasValue ? item.Data.CTMaximum.Value / 10.0 : double.NaN
                    }, item.Data.Tag ? BatchReadingFlags.None : BatchReadingFlags.GaugeExcluded);

                    // For fixed-size batches the included readings are grouped into numbered
                    // sub-batches of MultiCollectCount. With a count of 5, IncludedCount values 1,
                    // 6 and 11 open sub-batches "1", "2" and "3" starting at 0, 5 and 10. Values 2
                    // to 5 give deletedCount 1 to 4 and start index 0, so those readings join
                    // sub-batch "1".
                    if (gaugeBatch.FixedSize > 0)
                    {
                        if (item.Data.Tag && batch.IncludedCount > 0 && (batch.IncludedCount % batch.MultiCollectCount) == 1)
                        {
                            var subBatchName = (batch.SubBatchCount + 1).ToString(CultureInfo.InvariantCulture);

                            batch.AddSubBatch(subBatchName, batch.IncludedCount - 1, 1);
                        }
                        else if (batch.IncludedCount > 0)
                        {
                            var deletedCount = batch.IncludedCount - 1;
                            batch.AddReadingToLastSubBatch(deletedCount - (deletedCount % batch.MultiCollectCount), reading);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Same sequence as GetDryFilmThicknessBatch, for a duplex batch. Limits are set on both
        /// the COATING_THICKNESS and ZINC_THICKNESS columns, and each reading carries six values
        /// instead of three. No calibration type, material or method is assigned here.
        /// </summary>
        public void GetDuplexBatch(uint id, DuplexBatch batch)
        {
            string stringBatch = _comms.GetBatch(id);


            DateTime now = DateTime.Now;

            var gaugeBatch = JsonConvert.DeserializeObject<GaltadexBristolGaugeBatchItem>(stringBatch, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
            batch.CreatedDate = StringToDateTime(gaugeBatch.Timestamp, now);

            // Coating limits come from CTLimit and zinc limits from ZNLimit, each divided by ten
            // as for the thickness batch.
            batch.SetLimitEnabled(batch.IndexOfDataColumn("COATING_THICKNESS"), "Nominal", gaugeBatch.CTLimit.Nominal.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("COATING_THICKNESS"), "Nominal", gaugeBatch.CTLimit.Nominal.Value / 10.0);
            batch.SetLimitEnabled(batch.IndexOfDataColumn("COATING_THICKNESS"), "LowLimit", gaugeBatch.CTLimit.Low.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("COATING_THICKNESS"), "LowLimit", gaugeBatch.CTLimit.Low.Value / 10.0);
            batch.SetLimitEnabled(batch.IndexOfDataColumn("COATING_THICKNESS"), "HighLimit", gaugeBatch.CTLimit.High.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("COATING_THICKNESS"), "HighLimit", gaugeBatch.CTLimit.High.Value / 10.0);

            batch.SetLimitEnabled(batch.IndexOfDataColumn("ZINC_THICKNESS"), "Nominal", gaugeBatch.ZNLimit.Nominal.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("ZINC_THICKNESS"), "Nominal", gaugeBatch.ZNLimit.Nominal.Value / 10.0);
            batch.SetLimitEnabled(batch.IndexOfDataColumn("ZINC_THICKNESS"), "LowLimit", gaugeBatch.ZNLimit.Low.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("ZINC_THICKNESS"), "LowLimit", gaugeBatch.ZNLimit.Low.Value / 10.0);
            batch.SetLimitEnabled(batch.IndexOfDataColumn("ZINC_THICKNESS"), "HighLimit", gaugeBatch.ZNLimit.High.Enabled);
            batch.SetLimitValue(batch.IndexOfDataColumn("ZINC_THICKNESS"), "HighLimit", gaugeBatch.ZNLimit.High.Value / 10.0);

            GaltadexBristolCalibrationItem calItem = gaugeBatch.Calibrations.Last();

            batch.SetSideType(0, calItem.ProbeSideCount >= 1 ? calItem.Sides[0].Id : "");
            batch.SetSideType(1, calItem.ProbeSideCount >= 2 ? calItem.Sides[1].Id : "");

            DuplexBatch.CalibrationInfo c1 = default(DuplexBatch.CalibrationInfo);
            DuplexBatch.CalibrationInfo c2 = default(DuplexBatch.CalibrationInfo);

            c1.Enabled = calItem.ProbeSideCount >= 1;
            c1.IsFactory = calItem.ProbeCalibrationIndex == FactoryProbeCalibrationIndex;
            c1.Date = StringToDateTime(calItem.Sides[0].Timestamp, now);
            c1.ThickFoil = calItem.Sides[0].TopThickness / 10.0;
            c1.ThinFoil = calItem.Sides[0].BottomThickess / 10.0;
            c2.Enabled = calItem.ProbeSideCount >= 2;
            c2.IsFactory = calItem.ProbeCalibrationIndex == FactoryProbeCalibrationIndex;
            if (calItem.ProbeSideCount >= 2)
            {
                c2.Date = StringToDateTime(calItem.Sides[1].Timestamp, now);
                c2.ThickFoil = calItem.Sides[1].TopThickness / 10.0;
                c2.ThinFoil = calItem.Sides[1].BottomThickess / 10.0;
            }

            batch.CalibrationInfoSide0 = c1;
            batch.CalibrationInfoSide1 = c2;

            // History ranges are built as in GetDryFilmThicknessBatch: each calibration ends where
            // the next one's ReadingFrom begins.
            ThicknessBatch.CalibrationHistoryInfo[] history = new ThicknessBatch.CalibrationHistoryInfo[gaugeBatch.Calibrations.Length];
            for (int i = 0; i < gaugeBatch.Calibrations.Length; i++)
            {
                if (i > 0)
                {
                    history[i - 1].ReadingTo = gaugeBatch.Calibrations[i].ReadingFrom;
                }

                history[i] = new ThicknessBatch.CalibrationHistoryInfo();
                history[i].ReadingFrom = gaugeBatch.Calibrations[i].ReadingFrom + 1;
                history[i].ReadingTo = gaugeBatch.NumberOfReadings;
                history[i].SideInfo = new ThicknessBatch.CalibrationHistorySideInfo[gaugeBatch.Calibrations[i].ProbeSideCount];

                for (int j = 0; j < gaugeBatch.Calibrations[i].ProbeSideCount; j++)
                {
                    history[i].SideInfo[j].Date = StringToDateTime(gaugeBatch.Calibrations[i].Sides[j].Timestamp, now);
                    history[i].SideInfo[j].ThinFoil = gaugeBatch.Calibrations[i].Sides[j].BottomThickess / 10.0;
                    history[i].SideInfo[j].ThickFoil = gaugeBatch.Calibrations[i].Sides[j].TopThickness / 10.0;
                }
            }
            batch.CalibrationHistory = history;

            batch.ProbeId = gaugeBatch.Calibration.ProbeSerial;
            batch.ProbeType = gaugeBatch.Calibration.ProbeType;

            if (gaugeBatch.CollectId != InvalidCollectId) //load collect 
            {
                batch.CollectState = null;
                batch.MultiCollect = null;

                var collects = _collectTemplateService.GetCollects();

                //if it has name then can load from our side instead of downloading
                if (!string.IsNullOrEmpty(gaugeBatch.CollectName))
                {
                    var templateData = collects.FirstOrDefault(x => x.Name.StartsWith(gaugeBatch.CollectName));
                    if (templateData != null)
                    {
                        var layout = _collectTemplateService.GetMultiCollectLayout(templateData.FilePath);
                        if (layout.TotalReadingCount == gaugeBatch.FixedSize)
                        {
                            batch.MultiCollect = layout;
                        }
                    }
                }

                if (batch.MultiCollect == null) //download collect
                {
                    batch.MultiCollect = GetMultiCollect(gaugeBatch.CollectId);
                }
            }

            foreach (var item in gaugeBatch.Readings)
            {
                if (DateTime.TryParseExact(item.Data.Timestamp, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
                {
                    // Value order must match the batch's data columns: coating mean, zinc mean,
                    // coating minimum, coating maximum, zinc minimum, zinc maximum.
                    var reading = batch.AddReading(dateTime, new double[]{
                        item.Data.CTMean.HasValue ? item.Data.CTMean.Value / 10.0 : double.NaN,
                        item.Data.ZNMean.HasValue ? item.Data.ZNMean.Value / 10.0 : double.NaN,
                        item.Data.CTMinimum.HasValue ? item.Data.CTMinimum.Value / 10.0 : double.NaN,
                        item.Data.CTMaximum.HasValue ? item.Data.CTMaximum.Value / 10.0 : double.NaN,
                        item.Data.ZNMinimum.HasValue ? item.Data.ZNMinimum.Value / 10.0 : double.NaN,
                        item.Data.ZNMaximum.HasValue ? item.Data.ZNMaximum.Value / 10.0 : double.NaN
                    }, item.Data.Tag ? BatchReadingFlags.None : BatchReadingFlags.GaugeExcluded);

                    // Sub-batch grouping uses the same IncludedCount and MultiCollectCount
                    // arithmetic as the thickness batch.
                    if (gaugeBatch.FixedSize > 0)
                    {
                        if (item.Data.Tag && batch.IncludedCount > 0 && (batch.IncludedCount % batch.MultiCollectCount) == 1)
                        {
                            var subBatchName = (batch.SubBatchCount + 1).ToString(CultureInfo.InvariantCulture);

                            batch.AddSubBatch(subBatchName, batch.IncludedCount - 1, 1);
                        }
                        else if (batch.IncludedCount > 0)
                        {
                            var deletedCount = batch.IncludedCount - 1;
                            batch.AddReadingToLastSubBatch(deletedCount - (deletedCount % batch.MultiCollectCount), reading);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Downloads the batch summaries as a single transfer object and returns only its Batches
        /// list.
        /// </summary>
        public List<GaltadexBristolGaugeBatchItem> GetBatchList()
        {
            var batchList = _comms.GetBatchList<GaltadexBristolGaugeBatchTranfer>();
            return batchList.Batches;
        }

        public List<DoverCollectItem> GetCollects()
        {
            var collectItem = _comms.GetCollectList();
            return collectItem;
        }

        /// <summary>
        /// The collect bytes are handed to the DoverGauge as given; nothing is parsed or checked
        /// here.
        /// </summary>
        public void AddCollect(byte[] data)
        {
            _comms.AddCollect(data);
        }

        public void DeleteCollect(uint id)
        {
            _comms.DeleteCollect(id);
        }

        public void DeleteBatch(uint id)
        {
            _comms.DeleteBatch(id);
        }

        /// <summary>
        /// Deserializes the gauge identity JSON with invariant culture; the hex-encoded label
        /// fields are decoded on demand by the Decoded properties.
        /// </summary>
        public GaltadexBristolGaugeIdentify GetGaugeInfo()
        {
            string info = _comms.GetGaugeInfo();

            return JsonConvert.DeserializeObject<GaltadexBristolGaugeIdentify>(info, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
        }

        /// <summary>
        /// Deserializes the readings JSON into the live-reading result type, whose Readings array
        /// defaults to empty when the key is absent.
        /// </summary>
        public GaltadexBristolGaugeLiveReadingItems GetLiveReading()
        {
            string info = _comms.GetLiveReadings();

            return JsonConvert.DeserializeObject<GaltadexBristolGaugeLiveReadingItems>(info, new JsonSerializerSettings() { Culture = CultureInfo.InvariantCulture });
        }

        /// <summary>
        /// Leaves batching mode on the gauge, then blocks the calling thread for 150 ms before
        /// returning.
        /// </summary>
        public void LeaveBatching()
        {
            _comms.LeaveBatching();
            Thread.Sleep(150); //necessary!
        }

        /// <summary>
        /// Only records that disposal has happened; a second call finds the flag already set and
        /// does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #region Gauge JSON -> c#

        /// <summary>
        /// Integer codes as sent in the gauge JSON; the numeric values must stay as they are for
        /// the mapping to hold.
        /// </summary>
        public enum GaltadexBristolGaugeBatchCalibrationMethod
        {
            Smooth = 0,
            Profile = 1,
            Scan = 2,
            Duplex = 3
        }

        /// <summary>
        /// Unknown is -1, so it lies outside the zero-based range of the other modes.
        /// </summary>
        public enum GaltadexBristolGaugeBatchMeasureMode
        {
            Unknown = -1,
            Single = 0,
            Scan = 1,
            AutoRepeat = 2,
            Calibration = 3
        }

        public enum GaltadexBristolGaugeBatchType
        {
            Profile = 0,
            Smooth = 1,
            ISO19840 = 2,
            NSI00932 = 3,
            CountedAverage = 4,
            Advanced = 5,
            Austrialian = 6,
            IMOPSPC = 7,
            SSPC_PA2 = 8,
            Swedish = 9
        }

        public enum GaltadexBristolGaugeLiveReadingType
        {
            Scan = 0,
            Batch = 1,
        }

        /// <summary>
        /// One probe side's calibration as sent by the gauge. TopThickness and BottomThickess are
        /// divided by ten when copied into ThickFoil and ThinFoil.
        /// </summary>
        public class GaltadexBristolCalibrationSideItem
        {
            public string Id { get; set; }
            public int Method { get; set; }
            public int Substrate { get; set; }
            public int MinRange { get; set; }
            public int MaxRange { get; set; }
            public int ResolutionBelow { get; set; }
            public int ResolutionAbove { get; set; }
            public int ResolutionFulcrum { get; set; }
            public int CalibrationAbsolute { get; set; }
            public float CalibrationPercent { get; set; }
            public string Timestamp { get; set; }
            public int TopThickness { get; set; }
            public int BottomThickess { get; set; }
            public uint TopADC { get; set; }
            public uint BottomADC { get; set; }
            public int ScanOffset { get; set; }
            public uint FreeAirADC { get; set; }
        }

        /// <summary>
        /// ReadingFrom marks the reading count at which this calibration took over. Sides is
        /// indexed up to ProbeSideCount by the batch methods.
        /// </summary>
        public class GaltadexBristolCalibrationItem
        {
            public int ReadingFrom { get; set; }
            public string ProbeSerial { get; set; }
            public int ProbeSideCount { get; set; }
            public string ProbeType { get; set; }
            public string Id { get; set; }
            public string ProbeFactoryTimestamp { get; set; }
            public int ProbeCalibrationIndex { get; set; }
            public GaltadexBristolCalibrationSideItem[] Sides { get; set; }
        }

        /// <summary>
        /// Calibration supplies the probe serial and type, while Calibrations supplies the current
        /// calibration and the history. FixedSize greater than zero switches on sub-batch grouping
        /// and is compared with a local template's reading count.
        /// </summary>
        public class GaltadexBristolGaugeBatchItem
        {
            public GaltadexBristolCalibrationItem Calibration { get; set; }
            public GaltadexBristolCalibrationItem[] Calibrations { get; set; }
            public uint CollectId { get; set; }
            public string CollectName { get; set; }
            public int FixedSize { get; set; }
            public bool Duplex { get; set; }
            public GaltadexBristolGaugeLimitsItem CTLimit { get; set; }
            public GaltadexBristolGaugeLimitsItem ZNLimit { get; set; }
            public uint Id { get; set; }
            public string Name { get; set; }
            public int NumberOfReadings { get; set; }
            public List<GaltadexBristolGaugeReadingItem> Readings { get; set; }
            public string Timestamp { get; set; }
        }

        public class GaltadexBristolGaugeBatchTranfer
        {
            public List<GaltadexBristolGaugeBatchItem> Batches { get; set; }
        }

        public class GaltadexBristolGaugeIdentify
        {
            /// <summary>
            /// Decoded on every read; a null source string gives an empty result.
            /// </summary>
            public string DecodedUnicodeForBatch
            {
                get { return DecodeHexString(UnicodeForBatch); }
            }
            public string DecodedUnicodeForLimit
            {
                get { return DecodeHexString(UnicodeForLimit); }
            }

            public string FirmwareVersion { get; set; }
            public string Model { get; set; }
            public string PCBSerial { get; set; }
            public string PrefixForBatch { get; set; }
            public string PrefixForLimit { get; set; }
            public string Serial { get; set; }
            public string UnicodeForBatch { get; set; }
            public string UnicodeForLimit { get; set; }

            /// <summary>
            /// Each group of four hex digits becomes one UTF-16 character, so "00410042" becomes
            /// "AB". A group that is not valid hex makes Convert.ToInt32 throw.
            /// </summary>
            private string DecodeHexString(string value)
            {
                string text = "";
                if (value != null)
                {
                    for (int i = 0; i < value.Length; i += 4)
                    {
                        text += ((char)Convert.ToInt32(value.SafeSubstring(i, 4), 16)).ToString();
                    }
                }
                return text;
            }
        }

        public class GaltadexBristolGaugeLimitItem
        {
            public bool Enabled { get; set; }

            public double Value { get; set; }
        }

        public class GaltadexBristolGaugeLimitsItem
        {
            /// <summary>
            /// All four limits are created up front so that a limit missing from the JSON is never
            /// null and reads as disabled with value 0.
            /// </summary>
            public GaltadexBristolGaugeLimitsItem()
            {
                Nominal = new GaltadexBristolGaugeLimitItem();
                Low = new GaltadexBristolGaugeLimitItem();
                High = new GaltadexBristolGaugeLimitItem();
                Tolerance = new GaltadexBristolGaugeLimitItem();
            }

            public GaltadexBristolGaugeLimitItem High { get; set; }
            public GaltadexBristolGaugeLimitItem Low { get; set; }
            public GaltadexBristolGaugeLimitItem Nominal { get; set; }
            public GaltadexBristolGaugeLimitItem Tolerance { get; set; }
            public uint Id { get; set; }
            public string Name { get; set; }
            public string Timestamp { get; set; }

            /// <summary>
            /// Writes the same yyyy/MM/dd HH:mm:ss pattern that StringToDateTime parses.
            /// </summary>
            public void SetTimestamp(DateTime dateTime)
            {
                Timestamp = dateTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
        }

        public class GaltadexBristolGaugeLimitsTransfer
        {
            public List<GaltadexBristolGaugeLimitsItem> Limits { get; set; }
        }

        /// <summary>
        /// Type tells whether the reading came from a scan or from a batch.
        /// </summary>
        public class GaltadexBristolGaugeLiveReadingItem
        {
            public GaltadexBristolGaugeReadingItemData Reading { get; set; }
            public GaltadexBristolGaugeLiveReadingType Type { get; set; }
        }

        /// <summary>
        /// The readings the gauge took since the last request.
        /// </summary>
        public class GaltadexBristolGaugeLiveReadingResult
        {
            /// <summary>
            /// Defaults to an empty array so that a response without readings can be iterated
            /// without a null check.
            /// </summary>
            public GaltadexBristolGaugeLiveReadingItem[] Readings { get; set; } = new GaltadexBristolGaugeLiveReadingItem[0];
        }

        public class GaltadexBristolGaugeLiveReadingItems : GaltadexBristolGaugeLiveReadingResult
        {
        }

        public class GaltadexBristolGaugeReadingItem
        {
            public GaltadexBristolGaugeReadingItemData Data { get; set; }
            public int Index { get; set; }
        }

        /// <summary>
        /// Nullable values let the batch methods store NaN for any measurement the gauge left out.
        /// Tag decides whether the reading is included or flagged GaugeExcluded.
        /// </summary>
        public class GaltadexBristolGaugeReadingItemData
        {
            public double? CTMaximum { get; set; }
            public double? CTMean { get; set; }
            public double? CTMinimum { get; set; }
            public double? ZNMaximum { get; set; }
            public double? ZNMean { get; set; }
            public double? ZNMinimum { get; set; }
            public bool Tag { get; set; }
            public string Timestamp { get; set; }
        }
        #endregion Gauge JSON -> c#
    }
}
