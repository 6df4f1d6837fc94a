/*
 * Defines the base type for items placed on a report page. Each item keeps a float rectangle (X,
 * Y, Width, Height), visibility, selection and anchor settings. The base class handles hit
 * testing, moving, normalizing and repositioning when the page size changes. Most other members
 * are virtual no-ops or fixed returns for derived items to override. The XmlInclude list lets
 * XmlSerializer handle the derived types through this base type. Parent is excluded from XML, so a
 * deserialized item has no parent until something assigns it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Xml.Serialization;
using Device = Xamarin.Forms.Device;

namespace TalriZa.Model
{
	/// <summary>
	/// XmlSerializer only recognises derived types listed here when they are serialized through a
	/// ReportItemBase reference, so each new item type needs an entry.
	/// </summary>
	[XmlInclude(typeof(ReportItemCollectReadingTable))]
	[XmlInclude(typeof(ReportItemHorizontalLine))]
	[XmlInclude(typeof(ReportItemLink))]
	[XmlInclude(typeof(ReportItemBox))]
	[XmlInclude(typeof(ReportItemStatisticGrid))]
	[XmlInclude(typeof(ReportItemTextBox))]
	[XmlInclude(typeof(ReportItemCheckBox))]
	[XmlInclude(typeof(ReportItemRadioButton))]
	[XmlInclude(typeof(ReportItemMap))]
	[XmlInclude(typeof(ReportItemCalculationLink))]
	[XmlInclude(typeof(ReportItemMultiCollect))]
	[XmlInclude(typeof(ReportItemPhotos))]
	[XmlInclude(typeof(ReportItemRTF))]
	[XmlInclude(typeof(ReportItemChangeableImage))]
	[XmlInclude(typeof(ReportItemCollect))]
	[XmlInclude(typeof(ReportItemSurfaceCleanlinessReadings))]
	[XmlInclude(typeof(ReportItemText))]
	[XmlInclude(typeof(ReportItemResultTable))]
	[XmlInclude(typeof(ReportItemTable))]
	[XmlInclude(typeof(ReportItemNote))]
	[XmlInclude(typeof(ReportItemAdhesionReadings))]
	[XmlInclude(typeof(ReportItemImage))]
	[XmlInclude(typeof(ReportItemIndividualsChart))]
	[XmlInclude(typeof(ReportItemReadings))]
	[XmlInclude(typeof(ReportItemHistogramChart))]
	[XmlInclude(typeof(ReportItemGridReadings))]
	public class ReportItemBase : IDisposable, IChildItem<ReportPage>
	{
		/// <summary>
		/// The default Resize anchors scale both position and size in proportion to the page.
		/// </summary>
		public HorizontalAnchors HorizontalAnchor { get; set; } = HorizontalAnchors.Resize;

		public VerticalAnchors VerticalAnchor { get; set; } = VerticalAnchors.Resize;

		public bool Visible { get; set; } = true;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor; it leaves Parent null.
		/// </summary>
		public ReportItemBase() { }
		/// <summary>
		/// Appends the item to the page's Items as well as setting Parent; a null page throws on
		/// the Add call.
		/// </summary>
		public ReportItemBase(ReportPage parent)
		{
			Parent = parent;
			Parent.Items.Add(this);
		}

		/// <summary>
		/// Runs only if Dispose() was never called, since Dispose() suppresses finalization.
		/// </summary>
		~ReportItemBase()
		{
			Dispose(false);
		}

		public static OxyColor EditableColor = OxyColor.FromRgb(255, 209, 181);

		public virtual bool Editable
		{
			get { return false; }
		}

		public virtual bool Editing
		{
			get { return false; }
		}

		public virtual bool ForcePageRepeat
		{
			get { return false; }
		}

		public float Height { get; set; }

		[XmlIgnore]
		public ReportPage Parent { get; set; }

		[XmlIgnore]
		public RectangleF Rectangle
		{
			// The rectangle is derived from the four serialized properties, and the setter copies
			// all four back, which is why it is excluded from XML.
			get { return new RectangleF(this.X, this.Y, this.Width, this.Height); }
			set
			{
				this.X = value.X;
				this.Y = value.Y;
				this.Width = value.Width;
				this.Height = value.Height;
			}
		}

		public bool Selected { get; set; }

		public float Width { get; set; }

		public float X { get; set; }

		public float Y { get; set; }

		/// <summary>
		/// A rectangle with X 10 and Width -6 becomes corners 10 and 4, then X 4 and Width 6.
		/// </summary>
		public static RectangleF GetNormalizedRectangle(RectangleF r)
		{
			return GetNormalizedRectangle(r.X, r.Y, r.X + r.Width, r.Y + r.Height);
		}

		public static RectangleF GetNormalizedRectangle(PointF p1, PointF p2)
		{
			return GetNormalizedRectangle(p1.X, p1.Y, p2.X, p2.Y);
		}

		/// <summary>
		/// Swaps each coordinate pair so the result has non-negative size, for example corners
		/// (10,20) and (4,5) give X 4, Y 5, Width 6, Height 15.
		/// </summary>
		public static RectangleF GetNormalizedRectangle(float x1, float y1, float x2, float y2)
		{
			// normalize the rectangle
			if (x2 < x1)
			{
				float t = x2;
				x2 = x1;
				x1 = t;
			}
			if (y2 < y1)
			{
				float t = y2;
				y2 = y1;
				y1 = t;
			}
			return new RectangleF(x1, y1, x2 - x1, y2 - y1);
		}

		public virtual void ClearPageCache()
		{

		}

		public virtual bool DeleteBatch(int batchIndex)
		{
			return true;
		}

		public virtual bool DeleteLink(int link)
		{
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Draw(IPDFRenderContext gr)
		{

		}

		/// <summary>
		/// Draws a light grey outline with a transparent fill, then grid lines every 10 units from
		/// the top-left; a width of 25 gives vertical lines at offsets 0, 10 and 20.
		/// </summary>
		public void DrawHatch(IPDFRenderContext gr)
		{
			RectangleF r = GetNormalizedRectangle(Rectangle);

			// Draw a box around the outside
			gr.DrawRectangle(r.ToOxyRect(), OxyColor.FromArgb(0, 0, 0, 0), OxyColor.FromRgb(200, 200, 200), 1);

			// Draw the hatch
			OxyPen p = new OxyPen(OxyColor.FromRgb(200, 200, 200));
			for (int t = 0; t < r.Width; t+= 10)
				gr.DrawLine(r.Left + t, r.Top, r.Left + t, r.Bottom, p);

			for (int t = 0; t < r.Height; t += 10)
				gr.DrawLine(r.Left, r.Top + t, r.Right, r.Top + t, p);
		}

		public virtual void GetEndPhoto(Dictionary<int, int> maxPhoto)
		{

		}

		public virtual void GetEndRow(Dictionary<int, int> maxRow)
		{

		}

		public virtual void GetFieldInitialValues()
		{
		}

		public virtual void GetFieldNames(List<string> fields)
		{

		}

		/// <summary>
		/// Default size is 105 by 105 units.
		/// </summary>
		public virtual SizeF GetInitialiseSize()
		{
			return new SizeF(105, 105);
		}

		public virtual void HideEditor()
		{
		}

		/// <summary>
		/// Delegates to PointInObject so subclasses can change the hit shape without overriding
		/// this method.
		/// </summary>
		public virtual bool HitTest(PointF point)
		{
			if (this.PointInObject(point))
			{
				return true;
			}
			return false;
		}

		public virtual bool IntersectsWith(RectangleF rectangle)
		{
			return this.Rectangle.IntersectsWith(rectangle);
		}

		public virtual void Move(float deltaX, float deltaY)
		{
			this.X += deltaX;
			this.Y += deltaY;
		}

		/// <summary>
		/// Writes back through the Rectangle setter, so all four properties are updated together.
		/// </summary>
		public virtual void Normalize()
		{
			this.Rectangle = GetNormalizedRectangle(this.Rectangle);
		}

		public virtual void RenameField(string oldName, string newName)
		{

		}

		/// <summary>
		/// Worked case, going from a 600 by 800 page to 800 by 600 with X 100 and Width 50. Right
		/// gives X 300 and Center gives X 200. Resize gives X 133.3 and Width 66.7. Spread keeps
		/// Width and moves the centre from 125 to 166.7, so X becomes 141.7. Stretch gives Width
		/// 250.
		/// </summary>
		public virtual void Resize(SizeF currentPageSize, SizeF newPageSize)
		{
			// Remember that if both old and new sizes are portrait it is possible that the width is actually
			// bigger than height in the case of an item on the right of the page.
			float scaleWidth = newPageSize.Width / currentPageSize.Width;
			float scaleHeight = newPageSize.Height / currentPageSize.Height;
			float deltaWidth = newPageSize.Width - currentPageSize.Width;
			float deltaHeight = newPageSize.Height - currentPageSize.Height;

			// Horizontal
			switch (this.HorizontalAnchor)
			{
				// Left and Top anchors leave the coordinate unchanged.
				case HorizontalAnchors.Left: break;
				case HorizontalAnchors.Right:
					this.X += deltaWidth;
					break;
				case HorizontalAnchors.Center:
					this.X += deltaWidth / 2;
					break;
				case HorizontalAnchors.Resize:
					this.X *= scaleWidth;
					this.Width *= scaleWidth;
					break;
				case HorizontalAnchors.Spread:
					this.X = (this.X + this.Width / 2) * scaleWidth - this.Width / 2;
					break;
				case HorizontalAnchors.Stretch:
					this.Width += deltaWidth;
					break;
			}

			// Vertical
			switch (this.VerticalAnchor)
			{
				case VerticalAnchors.Bottom:
					this.Y += deltaHeight;
					break;
				case VerticalAnchors.Center:
					this.Y += deltaHeight / 2;
					break;
				case VerticalAnchors.Resize:
					this.Y *= scaleHeight;
					this.Height *= scaleHeight;
					break;
				case VerticalAnchors.Spread:
					this.Y = (this.Y + this.Height / 2) * scaleHeight - this.Height / 2;
					break;
				case VerticalAnchors.Stretch:
					this.Height += deltaHeight;
					break;
				case VerticalAnchors.Top: break;
			}
		}

		public virtual void SwapProject(Project origProject, Project newProject)
		{

		}

		public virtual void UpdateLinks()
		{
		}

		public virtual void UpdateStatistics()
		{

		}

		public virtual bool UsesCollect(int index)
		{
			return false;
		}

		public virtual bool UsesFieldName(string fieldName)
		{
			return false;
		}

		public virtual bool UsesImage(string signature)
		{
			return false;
		}

		public virtual bool UsesLink(int link)
		{
			return false;
		}

		/// <summary>
		/// The disposing argument is true from Dispose() and false from the finalizer; overrides
		/// should free managed objects only when it is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// RectangleF.Contains includes the left and top edges but excludes the right and bottom,
		/// and a rectangle with negative size contains no point.
		/// </summary>
		protected virtual bool PointInObject(PointF point)
		{
			return Rectangle.Contains(point);
		}
	}
}
