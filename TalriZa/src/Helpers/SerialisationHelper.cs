/*
 * Turns objects into XML with XmlSerializer and back, in matching pairs: Deflate-compressed XML as
 * bytes, a MemoryStream or a base64 string, and plain XML as a base64 string or a MemoryStream.
 * Compression uses SharpCompress Deflate at level 6. Each reader only accepts what its matching
 * writer produces, so a compressed string must go through DeserialiseFromString and an
 * uncompressed one through DeserialiseFromStringNoCompression. The old pair uses BinaryFormatter
 * with TalriZaSerializationBinder instead.
 */
#region Using Directives

using System;

using System.IO;

using System.Runtime.Serialization.Formatters.Binary;


using System.Xml;

using System.Xml.Serialization;

using SharpCompress.Compressors;

using SharpCompress.Compressors.Deflate;
using SharpCompress.IO;

#endregion



namespace TalriZa.Helpers
{
    public static class SerialisationHelper
    {
        /// <summary>
        /// Expects compressed XML such as SerialiseToByteArray produces.
        /// </summary>
        public static T DeserialiseFromByteArray <T>(byte[] serialised)
        {
            using (MemoryStream ms = new MemoryStream(serialised))
            {
                return DeserialiseFromMemoryStream<T>(ms);
            }
        }

        public static T DeserialiseFromMemoryStream <T>(MemoryStream serialised)
        {
            // Rewinds so a stream just written and left at its end is still inflated from its
            // first byte.
            serialised.Position = 0;

            using (DeflateStream ds = new DeflateStream(serialised, CompressionMode.Decompress, CompressionLevel.Level6))
            {
                XmlSerializer serializer = new XmlSerializer(typeof (T));

                XmlReaderSettings readerSettings = new XmlReaderSettings();

                // Disposing the reader also closes the deflate stream it reads from.
                readerSettings.CloseInput       = true;

                readerSettings.IgnoreWhitespace = true;

                using (XmlReader reader = XmlReader.Create(ds, readerSettings))
                {
                    return (T) serializer.Deserialize(reader);
                }
            }
        }

        public static T DeserialiseFromString <T>(string serialised)
        {
            // Only the exact empty string short-circuits to default(T); null reaches
            // FromBase64String, which throws.
            if (serialised == "")
            {
                return default(T);
            }
            else
            {
                // Order is base64 decode, then inflate, then parse XML straight from the deflate
                // stream.
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(serialised)))
                {
                    using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress, CompressionLevel.Level6))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof (T));

                        return (T) serializer.Deserialize(ds);
                    }
                }
            }
        }

        public static T DeserialiseFromStringNoCompression <T>(string serialised)
        {
            if (serialised == "")
            {
                return default(T);
            }
            else
            {
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(serialised)))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof (T));

                    return (T) serializer.Deserialize(ms);
                }
            }
        }

        /// <summary>
        /// Reads plain XML from the stream's current position without rewinding. Pairs with
        /// SerialiseToMemoryStreamNoCompression, which rewinds before returning.
        /// </summary>
        public static T DeserialiseFromStreamNoCompression <T>(Stream serialised)
        {
            //  Allows an empty stream to return null rather than an exception being thrown by the framework.

            if (serialised.Length == 0)
            {
                return default(T);
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(typeof (T));

                return (T) serializer.Deserialize(serialised);
            }
        }

        public static MemoryStream SerialiseToMemoryStreamNoCompression <T>(T objectToSerialise)
        {
            MemoryStream result = new MemoryStream();

            // Uses the runtime type rather than T, so a derived instance is written with its own
            // members; a null object throws here.
            XmlSerializer serializer = new XmlSerializer(objectToSerialise.GetType());

            serializer.Serialize(result, objectToSerialise);

            // Left at the start so the caller can read it directly; the caller owns and disposes
            // the stream.
            result.Position = 0;

            return result;
        }

        #region Old Methods

        public static T FastDeserialiseFromString <T>(string serialised)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(serialised)))
            {
                BinaryFormatter bf = new BinaryFormatter();

                // The binder rewrites the assembly name on write and resolves types by name alone
                // on read.
                bf.Binder = new TalriZaSerializationBinder();

                return (T) bf.Deserialize(ms);
            }
        }

        public static string FastSerialiseToString <T>(T objectToSerialise)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();

                bf.Binder = new TalriZaSerializationBinder();

                bf.Serialize(ms, objectToSerialise);

                return Convert.ToBase64String(ms.ToArray());
            }
        }

        #endregion



        public static byte[] SerialiseToByteArray <T>(T objectToSerialise)
        {
            // Copies the compressed bytes out of the stream that SerialiseToMemoryStream returns.
            return SerialiseToMemoryStream<T>(objectToSerialise).ToArray();
        }

        public static MemoryStream SerialiseToMemoryStream <T>(T objectToSerialise)
        {
            MemoryStream result = new MemoryStream();

            // The wrapper keeps result open when the deflate stream is disposed, which flushes the
            // final compressed block; otherwise setting Position afterwards would fail on a closed
            // stream.
            using (DeflateStream ds = new DeflateStream(NonDisposingStream.Create(result, false), CompressionMode.Compress, CompressionLevel.Level6))
            {
                XmlSerializer serializer = new XmlSerializer(objectToSerialise.GetType());

                serializer.Serialize(ds, objectToSerialise);
            }

            result.Position = 0;

            return result;
        }

        public static string SerialiseToString <T>(T objectToSerialise)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, CompressionLevel.Level6))
                {
                    XmlSerializer serializer = new XmlSerializer(objectToSerialise.GetType());

                    serializer.Serialize(ds, objectToSerialise);
                }

                // Read only after the deflate stream is disposed, so the compressed data is
                // complete; MemoryStream.ToArray still works even if ms was closed along with it.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string SerialiseToStringNoCompression <T>(T objectToSerialise)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(objectToSerialise.GetType());

                // Not compressed, so the base64 text carries the raw XML bytes.
                serializer.Serialize(ms, objectToSerialise);

                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
