/*
 * Stores byte arrays by key and supports two serialisation paths. Binary serialisation records an
 * ItemCount and then one Item{i} entry per pair, and the protected constructor reads them back in
 * the same order. XML serialisation writes each pair as an Item element holding a Key and a Value.
 * The key goes through an XmlSerializer for TKey and the bytes through one for byte[], which
 * writes base64, and ReadXml parses exactly that layout back. Both serialisers are created on
 * first use and reused.
 */
namespace TalriZa.Services
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.IO;

	[Serializable()]
	public class SerializableByteArrayDictionary<TKey>
		: Dictionary<TKey, byte[]>, IXmlSerializable, ISerializable
	{
		private const string ItemNodeName = "Item";
		private const string KeyNodeName = "Key";
		private const string ValueNodeName = "Value";
		/// <summary>
		/// Created lazily by the properties below and reused for every item.
		/// </summary>
		private XmlSerializer _keySerializer;
		private XmlSerializer _valueSerializer;

		public SerializableByteArrayDictionary() { }
		public SerializableByteArrayDictionary(IDictionary<TKey, byte[]> dictionary) : base(dictionary) { }
		public SerializableByteArrayDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }
		public SerializableByteArrayDictionary(int capacity) : base(capacity) { }
		public SerializableByteArrayDictionary(IDictionary<TKey, byte[]> dictionary, IEqualityComparer<TKey> comparer)
			: base(dictionary, comparer) { }
		public SerializableByteArrayDictionary(int capacity, IEqualityComparer<TKey> comparer)
			: base(capacity, comparer) { }

		// deserialize object: read back the number of KeyValue pairs, then each pair
		protected SerializableByteArrayDictionary(SerializationInfo info, StreamingContext context)
		{
			// Duplicate keys make Add throw. The pairs are added with the default key comparer,
			// because this constructor passes none to the base class.
			int itemCount = info.GetInt32("ItemCount");
			for (int i = 0; i < itemCount; i++)
			{
				KeyValuePair<TKey, byte[]> kvp = (KeyValuePair<TKey, byte[]>)info.GetValue(string.Format("Item{0}", i), typeof(KeyValuePair<TKey, byte[]>));
				this.Add(kvp.Key, kvp.Value);
			}
		}

		// serialize object
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// save actual number of KeyValue pairs
			info.AddValue("ItemCount", this.Count);
			// Indices run from 0 to Count-1, matching the names read back by the deserialising
			// constructor.
			int i = 0;
			foreach (KeyValuePair<TKey, byte[]> kvp in this)
			{
				info.AddValue(string.Format("Item{0}", i), kvp, typeof(KeyValuePair<TKey, byte[]>));
				i++;
			}
		}

		private XmlSerializer KeySerializer
		{
			get
			{
				if (this._keySerializer == null)
				{
					this._keySerializer = new XmlSerializer(typeof(TKey));
				}
				return this._keySerializer;
			}
		}

		protected XmlSerializer ValueSerializer
		{
			get
			{
				if (this._valueSerializer == null)
				{
					this._valueSerializer = new XmlSerializer(typeof(byte[]));
				}
				return this._valueSerializer;
			}
		}

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// An empty element such as <Dict/> has no end tag, so it is consumed here and the method
			// returns before the trailing ReadEndElement, which would fail.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			// Moves from the wrapper's start tag onto its first child; running out of input here
			// is reported as an XmlException.
			if (!reader.Read())
			{
				throw new XmlException("Error in Deserialization of Dictionary");
			}

			// Each pass consumes one whole Item, so the loop ends on the wrapper's end tag, which
			// is consumed after the loop.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				reader.ReadStartElement(ItemNodeName);

				reader.ReadStartElement(KeyNodeName);
				TKey key = (TKey)this.KeySerializer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadStartElement(ValueNodeName);
				// The base64 content is decoded in 4096-byte chunks until a read returns less than
				// a full buffer. For 5000 bytes the reads return 4096 and then 904. For exactly
				// 8192 bytes they return 4096, 4096 and then 0, which writes nothing.
				byte[] buffer = new byte[4096];
				byte[] data;
				using (var stream = new MemoryStream())
				{
					int numberBytesRead;
					do
					{
						numberBytesRead = reader.ReadElementContentAsBase64(buffer, 0, buffer.Length);
						stream.Write(buffer, 0, numberBytesRead);
					} while (numberBytesRead == buffer.Length);
					data = stream.ToArray();
				}

				reader.ReadEndElement();

				reader.ReadEndElement();

				// A key that appears twice makes Add throw.
				this.Add(key, data);
				// Skips whitespace between items so the loop condition sees either the next Item
				// or the wrapper's end tag.
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// Writes only the Item elements; the enclosing element is written by whoever
			// serialises this dictionary.
			foreach (KeyValuePair<TKey, byte[]> kvp in this)
			{
				writer.WriteStartElement(ItemNodeName);

				writer.WriteStartElement(KeyNodeName);
				KeySerializer.Serialize(writer, kvp.Key);
				writer.WriteEndElement();

				writer.WriteStartElement(ValueNodeName);
				ValueSerializer.Serialize(writer, kvp.Value);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}
	}
}
