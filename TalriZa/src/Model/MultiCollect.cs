using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TalriZa.Helpers;

namespace TalriZa.Model
{
    /// <summary>
    /// A collect pattern over one picture: areas of the picture, each with the places where its
    /// readings are taken, in reading order. Saved as XML (.ecd2 files), and inside a batch as the
    /// compressed string of SerialiseToString.
    /// </summary>
    public class MultiCollect
    {
        public string Guid { get; set; }

        public string Name { get; set; }

        public byte[] Image { get; set; }

        public List<MultiCollectArea> Areas { get; set; } = new List<MultiCollectArea>();

        /// <summary>
        /// One reading per place, over all the areas.
        /// </summary>
        [XmlIgnore]
        public int TotalReadingCount => Areas.Sum(a => a.Readings.Count);

        public static string SerialiseToString(MultiCollect multiCollect)
        {
            return SerialisationHelper.SerialiseToString(multiCollect);
        }

        /// <summary>
        /// An empty string gives null.
        /// </summary>
        public static MultiCollect DeserialiseFromString(string serialised)
        {
            return SerialisationHelper.DeserialiseFromString<MultiCollect>(serialised);
        }
    }

    /// <summary>
    /// A part of the picture, as fractions of the picture's longer side.
    /// </summary>
    public class MultiCollectArea
    {
        public string Description { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public List<MultiCollectReading> Readings { get; set; } = new List<MultiCollectReading>();
    }

    public class MultiCollectReading
    {
        public bool Placed { get; set; }

        public float X { get; set; }

        public float Y { get; set; }
    }

    public class MultiCollectIndexed : BaseIndexed
    {
        public string Guid { get; set; }

        public int ReadingCount { get; set; }

        public string Name => System.IO.Path.GetFileNameWithoutExtension(FilePath);
    }
}
