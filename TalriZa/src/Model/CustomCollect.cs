/*
 * Models one collection page layout: a list of items, chiefly CollectItemReading slots keyed by
 * reading index, plus the reading count, chosen columns, an array of limit sets, an image and a
 * batch type. SaveState and LoadState copy these to and from a CollectState, and LoadState
 * rebuilds each item from its stored type name through a constructor that takes the collect.
 * SetupForPage fills the reading slots with text and pass states from a Batch for one page, and
 * picks the first empty slot as MeasureItem, which SetMeasure then toggles. Modified raises
 * ModifiedChanged only when its value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalriZa.Model
{
	public class CustomCollect
	{
		private string description = "";
		private string name = "";
		/// <summary>
		/// Defaults give one reading column, column 0, and one limit set with default values.
		/// </summary>
		private int[] readingColumns = new int[1];
		private CollectLimitInfo[] limit = new CollectLimitInfo[] { new CollectLimitInfo() };

		public CustomCollect()
		{
			// Items is created once here and never replaced, because the field is readonly; the
			// collection receives this collect as its owner.
			items = new CollectItemCollection(this);
		}

		~CustomCollect()
		{
			Dispose(false);
		}

		public const float CollectPageSize = 200;

		public CollectLimitInfo[] Limit
		{
			get { return limit; }
			set { limit = value; }
		}
		public int[] ReadingColumns
		{
			get { return readingColumns; }
			set { readingColumns = value; }
		}

		public event EventHandler<System.EventArgs> ModifiedChanged;

		private readonly CollectItemCollection items;

		private bool batchPerSet;
		private Type batchType;
		private string guid;
		private byte[] image;
		private CollectItemReading measureItem;
		private bool modified;
		private bool prompt;
		private int readingCount;
		private int readingOffset;

		public bool BatchPerSet
		{
			get { return batchPerSet; }
			set { batchPerSet = value; }
		}

		[XmlIgnore]
		public Type BatchType
		{
			get { return batchType; }
			set { batchType = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public string Guid { get => guid; set => guid = value; }

		[XmlIgnore]
		public byte[] Image
		{
			get { return image; }
			set { image = value; }
		}

		/// <summary>
		/// Shares the field with Image; since Image is XmlIgnore, XML serialization of the image
		/// goes through this property.
		/// </summary>
		public byte[] ImageBytes
		{
			get { return image; }
			set { image = value; }
		}

		public CollectItemCollection Items
		{
			get { return items; }
		}

		public CollectItemReading MeasureItem
		{
			get
			{
				return measureItem;
			}
		}

		public bool Modified
		{
			get { return modified; }
			set
			{
				if (modified != value)
				{
					modified = value;
					OnModifiedChanged();
				}
			}
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public bool Prompt
		{
			get { return prompt; }
			set { prompt = value; }
		}

		public int ReadingCount
		{
			get { return readingCount; }
			set { readingCount = value; }
		}

		public int ReadingOffset
		{
			get { return readingOffset; }
			set { readingOffset = value; }
		}

		public int ReadingsNotPlaced
		{
			// Counts reading items whose index lies in 0 to ReadingCount - 1 and subtracts that
			// count from ReadingCount. With ReadingCount 5 and items for readings 0, 2 and 7, the
			// result is 5 - 2 = 3.
			get
			{
				int n = 0;

				foreach (CollectItemBase item in items)
				{
					if (item is CollectItemReading ir && ir.Reading >= 0 && ir.Reading < ReadingCount)
						n++;
				}

				return ReadingCount - n;
			}
		}

		public void ClearInvalidReadings()
		{
			// Matches are gathered into a separate list before removal, so items is not changed
			// during its own foreach; negative reading indexes are kept.
			List<CollectItemBase> rr = new List<CollectItemBase>();

			foreach (CollectItemBase item in items)
			{
				if (item is CollectItemReading && (item as CollectItemReading).Reading >= readingCount)
					rr.Add(item);
			}

			foreach (CollectItemBase item in rr)
			{
				items.Remove(item);
				item.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		public bool HasReading(int reading)
		{
			foreach (CollectItemBase item in items)
			{
				if ((item is CollectItemReading) && ((item as CollectItemReading).Reading == reading))
					return true;
			}

			return false;
		}

		public void HideReadings()
		{
			// Hides every item, not only reading items.
			foreach (CollectItemBase item in items)
			{
				item.Visible = false;
			}
		}

		public void LoadState(CollectState state)
		{
			description = state.Description;
			name = state.Name;
			readingCount = state.ReadingCount;
			image = state.Image;
			batchType = TypeHelper.GetType(state.BatchTypeName);
			prompt = state.Prompt;
			batchPerSet = state.BatchPerSet;
			readingColumns = state.ReadingColumns;
            guid = state.Guid;

			// The limits array is rebuilt to the length of state.Limit, copying only the ids
			// listed by Batch.GetDefaultLimitIds.
			limit = new CollectLimitInfo[state.Limit.Length];

			for(int l = 0; l < limit.Length; l++)
			{
				limit[l] = new CollectLimitInfo();

				foreach(string i in Batch.GetDefaultLimitIds())
				{
					limit[l].SetLimitEnabled(i, state.GetLimitEnabled(l, i));
					limit[l].SetLimitValue(i, state.GetLimitValue(l, i));
				}
			}

			// Items are appended, not replaced, because each CreateInstance call runs the
			// constructor that adds the new item to Items; an entry whose type name resolves to
			// null is skipped.
			for (int i = 0; i < state.ItemStates.Count; i++)
			{
				Type itemType = TypeHelper.GetType(state.ItemStates[i].ItemType);

				if (itemType != null)
					((CollectItemBase)Activator.CreateInstance(itemType, this)).LoadState(state.ItemStates[i].ItemStateInfo);
			}
		}

		public int Redo()
		{
			return 0;
		}

		public CollectState SaveState()
		{
			CollectState state = new CollectState();

			state.Description = description;
			state.Name = name;
			state.ReadingCount = readingCount;
			state.Image = image;
			state.BatchTypeName = TypeHelper.GetFullName(batchType);
			state.Prompt = prompt;
			state.BatchPerSet = batchPerSet;
			state.ReadingColumns = readingColumns;
			state.ReadingsNotPlaced = ReadingsNotPlaced;
			state.Guid = guid;
			state.Limit = new CollectLimitInfo[limit.Length];

			for (int l = 0; l < limit.Length; l++)
			{
				state.Limit[l] = new CollectLimitInfo();

				foreach (string i in Batch.GetDefaultLimitIds())
				{
					state.Limit[l].SetLimitEnabled(i, limit[l].GetLimitEnabled(i));
					state.Limit[l].SetLimitValue(i, limit[l].GetLimitValue(i));
				}
			}

			if (state.Image != null)
				image = state.Image;
			else
				image = null;

			foreach (CollectItemBase item in items)
			{
				// Stores each item under its runtime type's full name so LoadState can recreate
				// the same subclass.
				state.ItemStates.Add(new CollectPageStateItemTuple(TypeHelper.GetFullName(item.GetType()), item.SaveState()));
			}

			return state;
		}

		public void SetMeasure(bool state)
		{
			if (measureItem != null)
				measureItem.DoMeasure = state;
		}

		public void SetupForPage(int page, Batch batch)
		{
			// Page p covers included readings p * ReadingCount to p * ReadingCount + ReadingCount
			// - 1; with ReadingCount 10, page 2 covers readings 20 to 29.
			readingOffset = page * readingCount;

			batch.GetColumn(0);

			bool first = true;

			// Reset first, so a page with no empty slot leaves MeasureItem null.
			measureItem = null;

			for (int i = 0; i < readingCount; i++)
			{
				IBatchReading reading = batch.GetIncludedReading(i + readingOffset);
				CollectItemReading ir = GetReadingItem(i);

				if (ir != null)
				{
					if (reading != null)
					{
						ir.Visible = true;
						ir.DoMeasure = false;

						// ActiveText and Passed are indexed by column position, so each needs at
						// least as many entries as ReadingColumns.
						for (int c = 0; c < readingColumns.Length; c++)
						{
							ir.ActiveText[c] = reading.ToDisplayString(readingColumns[c]);

							// Readings without the IncludeInStats flag are marked Excluded instead
							// of being checked against the limits.
							if ((reading.Flags & BatchReadingFlags.IncludeInStats) != 0)
							{
								if (batch.OutsideLimitForHighlight(readingColumns[c], reading[readingColumns[c]]) != LimitStatus.WithinSpecification)
									ir.Passed[c] = BlobPassStates.Failed;
								else
									ir.Passed[c] = BlobPassStates.Passed;
							}
							else
							{
								ir.Passed[c] = BlobPassStates.Excluded;
							}
						}
					}
					else
					{
						// Only the first slot without a reading, in index order, becomes the
						// measure target; later empty slots are just cleared.
						if (first)
						{
							first = false;

							measureItem = ir;
						}

						ir.Visible = true;
						ir.DoMeasure = false;

						for (int c = 0; c < readingColumns.Length; c++)
						{
							ir.ActiveText[c] = "";
							ir.Passed[c] = BlobPassStates.None;
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear search that returns the first reading item with that index, or null, in which
		/// case SetupForPage skips the slot.
		/// </summary>
		private CollectItemReading GetReadingItem(int index)
		{
			foreach (CollectItemBase item in items)
			{
				if (item is CollectItemReading rd && rd.Reading == index)
					return rd;
			}

			return null;
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose disposes the items and empties Items; the finalizer path
			// touches nothing.
			if (disposing)
			{
				foreach (CollectItemBase item in items)
					item.Dispose();

				items.Clear();
			}
		}

		protected void OnModifiedChanged()
		{
			if (ModifiedChanged != null)
				ModifiedChanged(this, new System.EventArgs());
		}
	}
}
