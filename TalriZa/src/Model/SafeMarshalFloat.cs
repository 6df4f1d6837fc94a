using System;
using System.Runtime.InteropServices;

namespace TalriZa.Model
{
    /// <summary>
    /// A float kept as its four bytes, so that the packed gauge and batch records holding it can be
    /// marshalled at any alignment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SafeMarshalFloat
    {
        private int _bits;

        public static implicit operator float(SafeMarshalFloat value) => BitConverter.Int32BitsToSingle(value._bits);

        public static implicit operator SafeMarshalFloat(float value) => new SafeMarshalFloat { _bits = BitConverter.SingleToInt32Bits(value) };

        public override string ToString() => ((float)this).ToString();
    }
}
