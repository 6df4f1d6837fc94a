/*
 * Holds one gauge batch's icon, indexed type, name, reading count and slot; EmptySlot equals
 * 65535, the UInt16 maximum.
 */
using System;
using TalriZa.Model;

namespace TalriZa.Services
{
	public class Gauge456MK3Batch : IGaugeBatch
	{
		public string Icon { get; set; }
	    public IndexedType IndexedType { get; set; }
		public string Name { get; set; }
		public int Readings { get; set; }
		public int Slot { get; set; }

		public const int EmptySlot = UInt16.MaxValue;
	}
}
