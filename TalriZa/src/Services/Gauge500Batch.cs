/*
 * Holds one gauge batch's metadata (name, icon, slot, dates, reading counts) plus an optional list
 * of child batches added one at a time.
 */
using System;
using System.Collections.Generic;

using TalriZa.Model;

namespace TalriZa.Services
{
	public class Gauge500Batch : IGaugeBatch
	{
		public const int EmptySlot = 65535;

		List<Gauge500Batch> _subBatches = null;

		public int AutoBatchPreviousSlot {
			get;
			set;
		}

		public int FixedReadings { get; set; }

		public bool HasSubBatches => _subBatches != null && _subBatches.Count > 0;

		public IndexedType IndexedType {
			get;
			set;
		}

		public string Icon { get; set; }

		public bool IsFixed { get; set; }

		public string Name { get; set; }

		public int Slot { get; set; }

		public DateTime CreatedDate { get; set; }

		public DateTime UpdatedDate { get; set; }

		public void AddSubBatch (Gauge500Batch file)
		{
			// The child list is created on first use, so HasSubBatches stays false until a child
			// is added.
			if (_subBatches == null)
				_subBatches = new List<Gauge500Batch> ();

			_subBatches.Add (file);
		}

		public List<Gauge500Batch> GetSubBatches ()
		{
			// Hands back a copy of the list, or null if no child was ever added.
			return _subBatches != null ? new List<Gauge500Batch> (_subBatches) : _subBatches;
		}
	}
}
