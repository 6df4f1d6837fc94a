/*
 * Wraps an OxyColor so it can be XML-serialized as a single text value. WriteXml writes the ARGB
 * value as a signed decimal integer, or the EMPTY marker for an invisible colour, and ReadXml
 * reverses this. The implicit conversion lets an XmlColor be passed wherever an OxyColor is
 * expected. ConstrastingColor derives an opaque grey meant to stand out against the stored colour.
 */
using OxyPlot;
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TalriZa.Model
{
    /// <summary>
    /// An XML-serializable wrapper for <see cref="OxyColor"/>.
    /// </summary>
    [Serializable]
    public struct XmlColor : IXmlSerializable
    {
        private const string EmptyFlag = "EMPTY";

        private OxyColor _color;

        public XmlColor(OxyColor color)
        {
            _color = color;
        }

        public static XmlColor Transparent => FromArgb(0, 0, 0, 0);

        /// <summary>
        /// A color that is contrasting with the current value of this instance.
        /// </summary>
        public XmlColor ConstrastingColor
        {
            get
            {
                var uintcolor = OxyColor.ToUint();

                OxyColor col2;
                // This tests whether each of the three low bytes lies within 64 of 128, that is
                // from 64 to 192. Colours near the middle are shifted by adding 0x808080 and
                // masking to 24 bits, while any other colour has its RGB bits inverted.
                if (Math.Abs((int)(uintcolor & 0xff) - 128) <= 64 && Math.Abs((int)((uintcolor >> 8) & 0xff) - 128) <= 64 && Math.Abs((int)((uintcolor >> 16) & 0xff) - 128) <= 64)
                {
                    col2 = OxyColor.FromUInt32(0x808080 + uintcolor & 0xFFFFFF);
                }
                else
                {
                    // Example: opaque red 0xFFFF0000 fails the mid-range test and becomes
                    // 0xFF00FFFF.
                    col2 = OxyColor.FromUInt32(uintcolor ^ 0xFFFFFF);
                }

                // These are luma weights. For the cyan above, 0 + 255 × 0.59 + 255 × 0.11 = 178.5,
                // which truncates to a grey of 178.
                var grey = (byte) (col2.R * 0.3 + col2.G * 0.59 + col2.B * 0.11);

                return FromRgb(grey, grey, grey);
            }
        }

        public OxyColor OxyColor
        {
            get { return _color; }
            set { _color = value; }
        }

        #region Static Methods
        public static XmlColor FromArgb(byte a, byte r, byte g, byte b)
        {
            return new XmlColor(OxyColor.FromArgb(a, r, g, b));
        }

        public static XmlColor FromRgb(byte r, byte g, byte b)
        {
            return new XmlColor(OxyColor.FromRgb(r, g, b));
        }

        public static implicit operator OxyColor(XmlColor color)
        {
            return color.OxyColor;
        }

        public static XmlColor FromArgbInt(uint color)
        {
            return new XmlColor(OxyColor.FromUInt32(color));
        }
        #endregion Static Methods

        #region Instance Methods
        public uint ToArgbInt()
        {
            return this.OxyColor.ToUint();
        }

        public bool IsVisible()
        {
            return _color.IsVisible();
        }
        #endregion Instance Methods

        #region IXmlSerializable Members
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            try
            {
                var val = reader.ReadString();
                if (val == EmptyFlag)
                {
                    _color = OxyColor.FromArgb(0, 0, 0, 0);
                }
                else
                {
                    // The text is parsed as a signed int and cast back to uint to match WriteXml,
                    // so opaque white written as -1 reads back as 0xFFFFFFFF.
                    var valInt = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
                    _color = OxyColor.FromUInt32((uint) valInt);
                }
            }
            catch
            {
                // Any failure while reading or parsing yields opaque black instead of an
                // exception.
                _color = OxyColor.FromRgb(0, 0, 0);
            }

            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Every invisible colour is written as EMPTY and reads back as all-zero ARGB, so its
            // RGB bits are not kept.
            if (_color.IsInvisible())
            {
                writer.WriteString(EmptyFlag);
            }
            else
            {
                var intVal = _color.ToUint();
                writer.WriteString(((int)intVal).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        #endregion IXmlSerializable Members

        #region Public Methods
        public override string ToString()
        {
            return _color.ToString();
        }
        #endregion Public Methods
    }
}
