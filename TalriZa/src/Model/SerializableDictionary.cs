/*
 * Lets a dictionary go through XmlSerializer: WriteXml writes each entry as an item element
 * holding a key element and a value element, and ReadXml walks those elements back in the same
 * order, adding each pair. Keys always use a plain XmlSerializer for TKey, while values go through
 * the virtual SerialiseValue and DeserialiseValue, so a subclass can change only how values are
 * stored.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TalriZa.Model
{
    /// <summary>
    /// Dictionary that XmlSerializer can write and read: each entry is an item element holding a key
    /// element and a value element, as SerializableByteArrayDictionary does for byte arrays.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string ItemNodeName = "item";
        private const string KeyNodeName = "key";
        private const string ValueNodeName = "value";

        public SerializableDictionary()
        {
        }

        public SerializableDictionary(int capacity)
            : base(capacity)
        {
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Writes one value inside its value element; a subclass may store its values another way.
        /// </summary>
        protected virtual void SerialiseValue(XmlWriter writer, TValue value)
        {
            new XmlSerializer(typeof(TValue)).Serialize(writer, value);
        }

        protected virtual TValue DeserialiseValue(XmlReader reader)
        {
            return (TValue)new XmlSerializer(typeof(TValue)).Deserialize(reader);
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            // A self-closing element has no end tag, so reading past it is all that is needed;
            // going on would look for an end element that is not there.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            reader.MoveToContent();
            // Loops until the dictionary's own end element; MoveToContent at the end of each pass
            // skips whitespace so this check sees the next item or that end.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement(ItemNodeName);
                reader.ReadStartElement(KeyNodeName);
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement(ValueNodeName);
                var value = DeserialiseValue(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // Add throws on a duplicate key, so XML holding the same key twice fails to load.
                Add(key, value);
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            foreach (var pair in this)
            {
                writer.WriteStartElement(ItemNodeName);
                writer.WriteStartElement(KeyNodeName);
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement(ValueNodeName);
                SerialiseValue(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
