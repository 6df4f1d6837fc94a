/*
 * Stores report images keyed by the decimal text of a CRC32 over their raw bytes. Images go into
 * the XML as strings through SerialisationHelper.
 */
using TalriZa.Helpers;
using OxyPlot;
using System.Globalization;
using System.Xml;

namespace TalriZa.Model
{
    public class ReportImageCache : SerializableDictionary<string, TalriZaImage>
    {
        protected override void SerialiseValue(XmlWriter writer, TalriZaImage value)
        {
            writer.WriteString(SerialisationHelper.FastSerialiseToString(value));
        }

        protected override TalriZaImage DeserialiseValue(XmlReader reader)
        {
            return SerialisationHelper.FastDeserialiseFromString<TalriZaImage>(reader.ReadString());
        }

        public string Add(OxyImageRaw imageData)
        {
            var data = imageData.GetData();
            // Identical image bytes give the same key, so adding the same picture again replaces
            // the entry rather than adding a new one.
            var crc = CRCHelper.CalcCRC32(data);
            var crcCode = crc.ToString(CultureInfo.InvariantCulture);
            this[crcCode] = new TalriZaBitmapImage(data);
            // The caller keeps this key to look the image up later.
            return crcCode;
        }
    }
}
