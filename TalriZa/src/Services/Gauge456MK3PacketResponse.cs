using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TalriZa.Extensions;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Holds one reply as raw bytes; items are the runs between MDLM (0x1c) bytes, so n delimiters
    /// give n+1 items and an empty reply still counts as one empty item.
    /// </summary>
    public class Gauge456MK3PacketResponse
    {
        private readonly List<byte> _data = new List<byte>();
        public List<byte> Data
        {
            get { return _data; }
        }

        private Gauge456MK3PacketType _type;
        public Gauge456MK3PacketType Type           // Determines/Sets the type of packet (Gauge456MK3PacketType)
        {
            get { return _type; }
            set { _type = value; }
        }

        public byte[] GetDecodedBytes(int index)    // Converts the hex-coded item at index to a byte array
        {
            var str = GetItemString(index);
            // Two hex chars make one byte; an odd trailing char is dropped, e.g. "0A1" gives one
            // byte 0x0A.
            var result = new byte[str.Length / 2];
            for (var i = 0; i < str.Length / 2; i++)
            {
                result[i] = Convert.ToByte(str.SafeSubstring(i * 2, 2), 16);
            }
            return result;
        }

        public double GetFloat(int index)           // Converts the hex-coded item at index from 4 bytes to a single-precision value
        {
            var result = new byte[4];
            var str = GetItemString(index);
            for (var i = 0; i < 4; i++)
                result[i] = Convert.ToByte(str.SafeSubstring(i * 2, 2), 16);
           // BitConverter uses the platform byte order, so the four decoded bytes are read in that
           // order, not as written.
           return BitConverter.ToSingle(result, 0);
        }

        public byte[] GetItemBytes(int index)       // Returns a byte[] of the item at index
        {
            var itemIndex = 0;
            var strOffset = 0;
            while (true)
            {
                // Find next delim
                var nextDelim = GetNextDelim(strOffset);
                // The last item has no trailing delimiter and runs to the end of the data.
                var itemEnd = nextDelim != -1 ? nextDelim : _data.Count;
                if (itemIndex == index)
                    return _data.GetRange(strOffset, itemEnd - strOffset).ToArray();
                if (nextDelim == -1)
                    break;
                strOffset = nextDelim + 1;
                itemIndex++;
            }
            // An index past the last item gives an empty array, the same as an empty item, so
            // IsItemNull cannot tell them apart.
            return new byte[0];
        }

        public int GetItemCount()                   // Returns the number of data items in the Response
        {
            var delim = 0;
            var count = 0;
            int nextDelim;
            while ((nextDelim = GetNextDelim(delim)) != -1)
            {
                delim = nextDelim + 1;
                count++;
            }
            // Counts delimiters plus one, so adjacent delimiters yield empty items and the count
            // is never zero.
            return count + 1;
        }

        public int GetItemInt32(int index)          // Converts the item at index from Unicode to an int32
        {
            return Convert.ToInt32(GetItemString(index), CultureInfo.InvariantCulture);
        }

        public int GetItemInt32FromHex(int index)   // Converts the item from hex Unicode to an int32
        {
            var str = GetItemString(index);
            return Convert.ToInt32(str, 16);
        }

        public string GetItemString(int index)      // Converts the item at index to an ASCII string
        {
            return Encoding.ASCII.GetString(GetItemBytes(index));
        }

        public string GetItemStringHexEncoded(int index)
        {
            // Convers a Unicode string of HEX-coded chars into the equivalent ASCII string
            var str = GetItemString(index);
            var result = new byte[str.Length / 2];
            // Reads str[i+1] without a check, so an odd-length item throws
            // IndexOutOfRangeException.
            for (var i = 0; i < str.Length; i += 2)
                result[i/2] = (byte)Convert.ToInt32(new string(new[] {str[i], str[i+1]}), 16);
            return Encoding.ASCII.GetString(result);
        }

        public List<string> GetItemStrings()        // Returns all the items as a list of strings
        {
            // Split the packet on the SIFST delimiter (28) and return as a list of strings
            var result = new List<string>();
            var strOffset = 0;
            while (true)
            {
                // Find next delim
                var nextDelim = GetNextDelim(strOffset);
                var strEnd = nextDelim != -1 ? nextDelim : _data.Count;
                result.Add(Encoding.ASCII.GetString(_data.GetRange(strOffset, strEnd - strOffset).ToArray()));
                if (nextDelim == -1)
                    break;
                strOffset = nextDelim + 1;
            }
            return result;
        }

        public uint GetItemUInt32FromHex(int index)  // Converts the item from hex-coded bytes to a uint32
        {
            var str = GetItemString(index);
            var result = new byte[4];
            for (var i = 0; i < 4; i++)
                result[i] = Convert.ToByte(str.SafeSubstring(i * 2, 2), 16);
           // Only the first eight hex chars are used, e.g. "01000000" gives 1 on a little-endian
           // device.
           return BitConverter.ToUInt32(result, 0);
        }

        public int GetNextDelim(int start)          // Gets the index of the next SIFST (28) delimiter
        {
            for (int i = start; i < _data.Count; i++)
                if (_data[i] == Gauge456MK3PacketResponse.MDLM)
                    return i;
            return -1;
        }

        public string GetUnicodeString(int index)   // Returns the unicode string coded in the byte block of the item at index
        {
            var bytes = GetDecodedBytes(index);
            // Swaps each byte pair so big-endian UTF-16 becomes the little-endian order
            // Encoding.Unicode expects; an odd byte count throws on bytes[i+1].
            for (int i = 0; i < bytes.Length; i+=2)
            {
                var temp = bytes[i];
                bytes[i] = bytes[i+1];
                bytes[i + 1] = temp;
            }
            return Encoding.Unicode.GetString(bytes);
        }

        public bool IsItemNull(int index)           // Returns true/false based on whether the item at index is null or not
        {
            return GetItemBytes(index).Length == 0;
        }

        public const byte ACK = 0x06;
        public const byte EOC = 0x001b;
        public const byte EOP = 0x0017;
        public const byte EOS = 0x0010;
        public const byte EOT = 0x0014;
        public const byte ESC = 0x0016;
        public const byte MDLM = 0x001c;
        public const byte NA = 0x0007;
        public const byte NAK = 0x0015;
        public const byte SOH = 0x01;
    }
}
