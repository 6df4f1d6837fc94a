using System;

namespace TalriZa.Model
{
	/// <summary>
	/// The place of one reading on a collect picture. While a page of readings is shown it carries
	/// each reading column's text and pass state, and whether it is the next one to measure.
	/// </summary>
	public class CollectItemReading : CollectItemBase
	{
		private string[] activeText = new string[0];
		private BlobPassStates[] passed = new BlobPassStates[0];

		public CollectItemReading()
		{
		}

		public CollectItemReading(CustomCollect parent) : base(parent)
		{
		}

		public int Reading { get; set; }

		public bool DoMeasure { get; set; }

		/// <summary>
		/// One text per reading column of the collect.
		/// </summary>
		public string[] ActiveText
		{
			get { return activeText = Fit(activeText); }
		}

		/// <summary>
		/// One pass state per reading column of the collect.
		/// </summary>
		public BlobPassStates[] Passed
		{
			get { return passed = Fit(passed); }
		}

		public override void LoadState(CollectItemStateInfo state)
		{
			base.LoadState(state);
			Reading = state.Load(CollectItemProperties.Reading, 0);
		}

		public override CollectItemStateInfo SaveState()
		{
			var state = base.SaveState();
			state.Save(CollectItemProperties.Reading, Reading);
			return state;
		}

		private T[] Fit<T>(T[] values)
		{
			var columns = Math.Max(1, Parent?.ReadingColumns?.Length ?? 1);
			if (values.Length < columns)
			{
				Array.Resize(ref values, columns);
			}
			return values;
		}
	}

	public class CollectItemCollection : ChildItemCollection<CustomCollect, CollectItemBase>
	{
		public CollectItemCollection(CustomCollect parent) : base(parent)
		{
		}
	}
}
