/*
 * Holds one point as two SafeMarshalFloat fields, laid out in declared order with one-byte
 * packing, so no padding sits between X and Y.
 */
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace TalriZa.Model
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AdhesionPoint
    {
        public SafeMarshalFloat X;
        public SafeMarshalFloat Y;

        /// <summary>
        /// Constructor
        /// </summary>
        public AdhesionPoint(float x, float y)
        {
            this.X = (SafeMarshalFloat)x;
            this.Y = (SafeMarshalFloat)y;
        }
    }
}
