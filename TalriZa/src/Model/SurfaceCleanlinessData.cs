/*
 * Byte-packed, field-ordered record of conductivity, extremes, four quadrant values and 194
 * measurements, laid out for unmanaged marshalling.
 */
using FlexCel.Core;
using System.Runtime.InteropServices;
namespace TalriZa.Model
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SurfaceCleanlinessData
	{
		public SafeMarshalFloat Conductivity;
		public SafeMarshalFloat Max;
		public SafeMarshalFloat Min;  
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public SafeMarshalFloat[] Quadrant;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 194)]
		public SafeMarshalFloat[] Measurements;

		/// <summary>
		/// A default struct leaves both arrays null; this sizes them to the marshalled lengths.
		/// </summary>
		public void Initialise()
		{
			Measurements = new SafeMarshalFloat[194];
			Quadrant = new SafeMarshalFloat[4];
		}
	} 
}
