using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using OxyPlot;

namespace TalriZa.Model
{
	/// <summary>
	/// One page of a report: its paper and orientation, its items, and where each batch's readings
	/// and photos start on it. A page whose items do not fit all the readings or photos is printed
	/// again, each time starting where the last copy stopped (see CustomReport.ExpandReport).
	/// </summary>
	public class ReportPage : IChildItem<CustomReport>, IDisposable
	{
		private CustomReport _parentReport;

		/// <summary>
		/// For XmlSerializer; the page joins a report when ParentReport is set.
		/// </summary>
		public ReportPage()
		{
			Items = new ChildItemCollection<ReportPage, ReportItemBase>(this);
		}

		/// <summary>
		/// Creates the page as the last page of the report.
		/// </summary>
		public ReportPage(CustomReport parent) : this()
		{
			ParentReport = parent;
		}

		public ChildItemCollection<ReportPage, ReportItemBase> Items { get; }

		public PageTypes PageType { get; set; } = PageTypes.Default;

		public PageOrientations PageOrientation { get; set; } = PageOrientations.Portrait;

		/// <summary>
		/// The paper size, in millimetres, when PageType is Custom.
		/// </summary>
		public SizeF CustomSize { get; set; } = new SizeF(210, 297);

		/// <summary>
		/// The first reading row of each batch on this page; a batch not listed starts at row 0.
		/// </summary>
		public SerializableDictionary<int, int> BatchStartRows { get; set; } = new SerializableDictionary<int, int>();

		/// <summary>
		/// The first photo of each batch on this page; a batch not listed starts at photo 0.
		/// </summary>
		public SerializableDictionary<int, int> BatchStartPhotos { get; set; } = new SerializableDictionary<int, int>();

		/// <summary>
		/// Setting it adds the page to the report's pages.
		/// </summary>
		[XmlIgnore]
		public CustomReport ParentReport
		{
			get { return _parentReport; }
			set
			{
				_parentReport = value;
				if (value != null && !value.Pages.Contains(this))
				{
					value.Pages.Add(this);
				}
			}
		}

		CustomReport IChildItem<CustomReport>.Parent
		{
			get { return _parentReport; }
			set { _parentReport = value; }
		}

		/// <summary>
		/// The page's size in millimetres, turned for landscape.
		/// </summary>
		[XmlIgnore]
		public SizeF Size
		{
			get
			{
				var portrait = PageType == PageTypes.Custom
					? CustomSize
					: PageTypesEnum.GetPageSize(ParentReport?.PrintMethod ?? PrintMethod.PDF, ParentReport?.PrinterPageSize ?? new SizeF(0, 0), PageType);
				return PageOrientationsEnum.RotateSize(portrait, PageOrientation);
			}
		}

		/// <summary>
		/// True when an item asks for the page to be repeated straight away while it has more to
		/// print, rather than after the report's other pages.
		/// </summary>
		public bool ForcePageRepeat => Items.Any(i => i.ForcePageRepeat);

		public bool HasEditFields => Items.Any(i => i.Editable);

		public int GetBatchStartRow(int batchIndex)
		{
			return BatchStartRows.TryGetValue(batchIndex, out var row) ? row : 0;
		}

		public int GetBatchStartPhoto(int batchIndex)
		{
			return BatchStartPhotos.TryGetValue(batchIndex, out var photo) ? photo : 0;
		}

		/// <summary>
		/// True when an item stops before the end of a batch's readings or photos, so a further copy
		/// of the page has more to show.
		/// </summary>
		public bool RequiresNewPage()
		{
			return NextStarts(GetEndRows(), GetBatchStartRow, b => b.RowCount).Any()
				|| NextStarts(GetEndPhotos(), GetBatchStartPhoto, b => b.PhotoCount).Any();
		}

		/// <summary>
		/// Moves the page on to the readings and photos after the last ones it shows.
		/// </summary>
		public void ExpandToNewPage()
		{
			foreach (var next in NextStarts(GetEndRows(), GetBatchStartRow, b => b.RowCount).ToList())
			{
				BatchStartRows[next.Key] = next.Value;
			}
			foreach (var next in NextStarts(GetEndPhotos(), GetBatchStartPhoto, b => b.PhotoCount).ToList())
			{
				BatchStartPhotos[next.Key] = next.Value;
			}
			ClearPageCache();
		}

		public void Draw(IPDFRenderContext gr, bool drawSelection, bool drawGrid, float gridSize)
		{
			if (drawGrid && gridSize > 0)
			{
				var pen = new OxyPen(OxyColor.FromRgb(230, 230, 230));
				for (float x = 0; x < Size.Width; x += gridSize)
				{
					gr.DrawLine(x, 0, x, Size.Height, pen);
				}
				for (float y = 0; y < Size.Height; y += gridSize)
				{
					gr.DrawLine(0, y, Size.Width, y, pen);
				}
			}
			foreach (var item in Items.Where(i => i.Visible))
			{
				item.Draw(gr);
				if (drawSelection && item.Selected)
				{
					gr.DrawRectangle(ReportItemBase.GetNormalizedRectangle(item.Rectangle).ToOxyRect(), OxyColors.Transparent, OxyColors.Blue, 1);
				}
			}
		}

		public void ClearPageCache()
		{
			foreach (var item in Items)
			{
				item.ClearPageCache();
			}
		}

		/// <summary>
		/// Removes the items that show the batch.
		/// </summary>
		public void DeleteBatch(int batchIndex)
		{
			Remove(Items.Where(i => !i.DeleteBatch(batchIndex)).ToList());
		}

		/// <summary>
		/// Removes the items that show the link.
		/// </summary>
		public void DeleteLink(int link)
		{
			Remove(Items.Where(i => !i.DeleteLink(link)).ToList());
		}

		public void GetFieldInitialValues()
		{
			foreach (var item in Items)
			{
				item.GetFieldInitialValues();
			}
		}

		public void GetFieldNameItems(string fieldName, List<ReportItemBase> items)
		{
			items.AddRange(Items.Where(i => i.UsesFieldName(fieldName)));
		}

		public void GetFieldNames(List<string> fields)
		{
			foreach (var item in Items)
			{
				item.GetFieldNames(fields);
			}
		}

		public void SwapProject(Project origProject, Project newProject)
		{
			foreach (var item in Items)
			{
				item.SwapProject(origProject, newProject);
			}
		}

		public void UpdateLinks()
		{
			foreach (var item in Items)
			{
				item.UpdateLinks();
			}
		}

		public void UpdateStatistics()
		{
			foreach (var item in Items)
			{
				item.UpdateStatistics();
			}
		}

		public bool UsesCollect(int index) => Items.Any(i => i.UsesCollect(index));

		public bool UsesImage(string signature) => Items.Any(i => i.UsesImage(signature));

		public bool UsesLink(int link) => Items.Any(i => i.UsesLink(link));

		public void Dispose()
		{
			foreach (var item in Items)
			{
				item.Dispose();
			}
		}

		private void Remove(List<ReportItemBase> items)
		{
			foreach (var item in items)
			{
				Items.Remove(item);
				item.Dispose();
			}
		}

		private Dictionary<int, int> GetEndRows()
		{
			var endRows = new Dictionary<int, int>();
			foreach (var item in Items)
			{
				item.GetEndRow(endRows);
			}
			return endRows;
		}

		private Dictionary<int, int> GetEndPhotos()
		{
			var endPhotos = new Dictionary<int, int>();
			foreach (var item in Items)
			{
				item.GetEndPhoto(endPhotos);
			}
			return endPhotos;
		}

		/// <summary>
		/// For each batch whose last row (or photo) shown is followed by more, and lies past where
		/// the page starts, the index to start the next copy at.
		/// </summary>
		private IEnumerable<KeyValuePair<int, int>> NextStarts(Dictionary<int, int> ends, Func<int, int> start, Func<Batch, int> count)
		{
			foreach (var end in ends)
			{
				if (ParentReport == null || !ParentReport.Batches.TryGetValue(end.Key, out var info) || info.Batch == null)
				{
					continue;
				}
				var next = end.Value + 1;
				if (next > start(end.Key) && next < count(info.Batch))
				{
					yield return new KeyValuePair<int, int>(end.Key, next);
				}
			}
		}
	}
}
