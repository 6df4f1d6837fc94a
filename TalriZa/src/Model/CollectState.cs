/*
 * Holds the saved state of one data collection as an XML-serializable object, along with a
 * per-item property bag. CollectState keeps the collection's settings, image bytes, reading counts
 * and a list of page items. Each item pairs a type name with a CollectItemStateInfo dictionary.
 * The single-value limit properties all read and write the first entry of the Limit array, while
 * GetLimitEnabled and GetLimitValue reach any column. The whole object goes to and from XML
 * through the serialise and deserialise methods. CollectItemStateInfo stores every property as an
 * invariant-culture string under the integer value of its CollectItemProperties key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using TalriZa.Helpers;

namespace TalriZa.Model
{
    /// <summary>
    /// Pairs an item's type name with its property dictionary. The public fields let XmlSerializer
    /// write both members of each ItemStates entry.
    /// </summary>
    public struct CollectPageStateItemTuple
    {
        public CollectItemStateInfo ItemStateInfo;
        public string ItemType;

        public CollectPageStateItemTuple(string itemType, CollectItemStateInfo itemState)
        {
            ItemType = itemType;
            ItemStateInfo = itemState;
        }
    }

    /// <summary>
    /// An empty namespace makes the root element carry no XML namespace.
    /// </summary>
    [XmlRoot(Namespace = "")]
    public class CollectState
    {
        public const string MinimumTalriZa2033 = "2.0.33";

        /// <summary>
        /// The side of the square that collect item positions are given in.
        /// </summary>
        public const int ImageSize = 1000;

        /// <summary>
        /// Starts with one element, which is zero, so a fresh state has one reading column.
        /// </summary>
        private int[] _readingColumns = new int[1];
        private bool _batchPerSet;
        private string _batchTypeName;
        private string _description;
        private string _guid;
        public int[] ReadingColumns
        {
            get { return _readingColumns; }
            set { _readingColumns = value; }
        }

        public bool BatchPerSet
        {
            get { return _batchPerSet; }
            set { _batchPerSet = value; }
        }

        public string BatchTypeName
        {
            get { return _batchTypeName; }
            set { _batchTypeName = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// Seeded with one CollectLimitInfo so that the HighLimit, LowLimit and NominalLimit
        /// accessors, which index Limit[0], work on a newly built instance.
        /// </summary>
        private CollectLimitInfo[] _limit = new CollectLimitInfo[] { new CollectLimitInfo() };

        /// <summary>
        /// This property, and the other single-value limit properties, go through the Limit
        /// property rather than _limit. Assigning a new array to Limit therefore changes what they
        /// read and write.
        /// </summary>
        public double HighLimit
        {
            get { return Limit[0].HighLimit; }
            set { Limit[0].HighLimit = value; }
        }

        public bool HighLimitEnabled
        {
            get { return Limit[0].HighLimitEnabled; }
            set { Limit[0].HighLimitEnabled = value; }
        }

        private byte[] _image = new byte[0];
        public byte[] Image
        {
            get { return _image; }
            set { _image = value; }
        }

        /// <summary>
        /// The list is created here and has no setter. XmlSerializer fills a get-only List by
        /// adding to the existing instance, so deserialised items land in this list.
        /// </summary>
        private List<CollectPageStateItemTuple> _itemStates = new List<CollectPageStateItemTuple>();
        public List<CollectPageStateItemTuple> ItemStates
        {
            get { return _itemStates; }
        }

        public double LowLimit
        {
            get { return Limit[0].LowLimit; }
            set { Limit[0].LowLimit = value; }
        }

        public bool LowLimitEnabled
        {
            get { return Limit[0].LowLimitEnabled; }
            set { Limit[0].LowLimitEnabled = value; }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public double NominalLimit
        {
            get { return Limit[0].NominalLimit; }
            set { Limit[0].NominalLimit = value; }
        }

        public bool NominalLimitEnabled
        {
            get { return Limit[0].NominalLimitEnabled; }
            set { Limit[0].NominalLimitEnabled = value; }
        }

        private bool _prompt;
        public bool Prompt
        {
            get { return _prompt; }
            set { _prompt = value; }
        }

        private int _readingCount;
        public int ReadingCount
        {
            get { return _readingCount; }
            set { _readingCount = value; }
        }

        private int _readingsNotPlaced;
        public int ReadingsNotPlaced
        {
            get { return _readingsNotPlaced; }
            set { _readingsNotPlaced = value; }
        }

        private DateTime _savedDate;
        public DateTime SavedDate
        {
            get { return _savedDate; }
            set { _savedDate = value; }
        }

        /// <summary>
        /// Returns false for any column at or past the end of the limit array, so columns with no
        /// limit data count as disabled. The limit key must be exactly "HighLimit", "Nominal" or
        /// "LowLimit"; the nominal key is "Nominal", not "NominalLimit".
        /// </summary>
        public bool GetLimitEnabled(int column, string limit)
        {
            if (column >= _limit.Length)
                return false;

            switch (limit)
            {
                case "HighLimit":
                    return Limit[column].HighLimitEnabled;
                case "Nominal":
                    return Limit[column].NominalLimitEnabled;
                case "LowLimit":
                    return Limit[column].LowLimitEnabled;
                default:
                    throw new Exception("Invalid column limit type");
            }
        }

        /// <summary>
        /// Reads a limit value with the same column check and keys as GetLimitEnabled. A column
        /// past the end of the array gives 0 instead of throwing. For example, with the default
        /// one-element array, column 1 with "HighLimit" returns 0.
        /// </summary>
        public double GetLimitValue(int column, string limit)
        {
            if (column >= _limit.Length)
                return 0;

            switch (limit)
            {
                case "HighLimit":
                    return Limit[column].HighLimit;
                case "Nominal":
                    return Limit[column].NominalLimit;
                case "LowLimit":
                    return Limit[column].LowLimit;
                default:
                    throw new Exception("Invalid column limit type");
            }
        }

        public byte[] SerialiseToByteArray()
        {
            return SerialisationHelper.SerialiseToByteArray(this);
        }

        /// <summary>
        /// Reads XML bytes back into a CollectState through a MemoryStream over the given array.
        /// This is the reverse of SerialiseToByteArray.
        /// </summary>
        public static CollectState DeserialiseFromByteArray(byte[] data)
        {
            using (MemoryStream m = new MemoryStream(data))
            {
                return (CollectState)new XmlSerializer(typeof(CollectState)).Deserialize(m);
            }
        }

        public static string SerialiseToString(CollectState value)
        {
            return SerialisationHelper.SerialiseToString<CollectState>(value);
        }

        public static CollectState DeserialiseFromString(string data)
        {
            return SerialisationHelper.DeserialiseFromString<CollectState>(data);
        }

        public CollectLimitInfo[] Limit
        {
            get { return _limit; }
            set { _limit = value; }
        }
    }

    /// <summary>
    /// Values are stored as strings so the dictionary serialises uniformly. Each typed Load parses
    /// the stored text, and each typed Save formats the value, so a property should be loaded with
    /// the same overload that saved it.
    /// </summary>
    public class CollectItemStateInfo : SerializableDictionary<int, string>
    {
        public CollectItemStateInfo(int capacity)
            : base(capacity)
        {
        }

        public CollectItemStateInfo() : base()
        {
        }

        /// <summary>
        /// Returns defaultValue only when the key is absent. A stored string that is present but
        /// cannot be parsed as an int makes int.Parse throw rather than fall back.
        /// </summary>
        public int Load(CollectItemProperties property, int defaultValue)
        {
            string value;
            if (TryGetValue((int)property, out value))
                return int.Parse(value, CultureInfo.InvariantCulture);

            return defaultValue;
        }

        /// <summary>
        /// Parsing with the invariant culture matches Save, so "1.5" reads back as 1.5 even under a
        /// culture that uses a comma for decimals.
        /// </summary>
        public double Load(CollectItemProperties property, double defaultValue)
        {
            string value;
            if (TryGetValue((int)property, out value))
                return double.Parse(value, CultureInfo.InvariantCulture);

            return defaultValue;
        }

        public float Load(CollectItemProperties property, float defaultValue)
        {
            string value;
            if (TryGetValue((int)property, out value))
                return float.Parse(value, CultureInfo.InvariantCulture);

            return defaultValue;
        }

        /// <summary>
        /// Colours are stored as the decimal text of their ARGB value packed into an unsigned int,
        /// and this overload rebuilds the colour from that number.
        /// </summary>
        public XmlColor Load(CollectItemProperties property, XmlColor defaultValue)
        {
            string value;
            if (TryGetValue((int)property, out value))
                return XmlColor.FromArgbInt(uint.Parse(value, CultureInfo.InvariantCulture));

            return defaultValue;
        }

        public string Load(CollectItemProperties property, string defaultValue)
        {
            string value;
            if (TryGetValue((int)property, out value))
                return value;

            return defaultValue;
        }

        /// <summary>
        /// bool.Parse accepts the "True" or "False" text that the bool Save writes.
        /// </summary>
        public bool Load(CollectItemProperties property, bool defaultValue)
        {
            string value;
            if (TryGetValue((int)property, out value))
                return bool.Parse(value);

            return defaultValue;
        }

        /// <summary>
        /// Handles types with no dedicated overload by passing the stored text through
        /// SerialisationHelper. Overload resolution picks a typed Load first, so an int default
        /// uses the int overload, not this one.
        /// </summary>
        public T Load<T>(CollectItemProperties property, T defaultValue)
        {
            string value;
            if (TryGetValue((int)property, out value))
                return SerialisationHelper.FastDeserialiseFromString<T>(value);

            return defaultValue;
        }

        public void Save(CollectItemProperties property, int value)
        {
            // The invariant culture keeps the stored text independent of the machine's locale.
            // Without it, a double such as 1.5 could be written as "1,5" and then fail to parse in
            // the matching Load.
            Add((int)property, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Save(CollectItemProperties property, double value)
        {
            Add((int)property, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Save(CollectItemProperties property, float value)
        {
            Add((int)property, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Save(CollectItemProperties property, XmlColor value)
        {
            // Stores the colour as its packed ARGB number so that the XmlColor Load can rebuild it
            // with FromArgbInt.
            Add((int)property, value.ToArgbInt().ToString(CultureInfo.InvariantCulture));
        }

        public void Save(CollectItemProperties property, bool value)
        {
            Add((int)property, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Save(CollectItemProperties property, string value)
        {
            Add((int)property, value);
        }

        public void Save<T>(CollectItemProperties property, T value)
        {
            Add((int)property, SerialisationHelper.FastSerialiseToString(value));
        }
    }
}
