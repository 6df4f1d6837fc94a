/*
 * Holds a Bluetooth module status record laid out for interop marshalling, with fixed-size text
 * and byte fields, and renders the address bytes as colon-separated hex.
 */
using System;
using System.Runtime.InteropServices;

namespace TalriZa.Services
{
    public struct DoverBluetoothModuleInfo
    {
        /// <summary>
        /// Marshalled as a single byte rather than the default four-byte boolean.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool Powered;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public string Version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public string PinCode;

        /// <summary>
        /// Each byte becomes two uppercase hex digits, joined by colons: bytes 0x01, 0xAB give
        /// "01:AB". A null Address gives an empty string.
        /// </summary>
        public string AddressAsString
        {
            get
            {
                string str = "";
                if (Address != null)
                {
                    foreach (var b in Address)
                    {
                        if (str != "")
                            str += ":";
                        str += b.ToString("X2");
                    }
                }
                return str;
            }
        }
    }
}
