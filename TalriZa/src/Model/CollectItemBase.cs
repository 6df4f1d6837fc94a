/*
 * Holds the position, size, anchoring and visibility of one item placed on a CustomCollect, and
 * converts those fields to and from a CollectItemStateInfo keyed by CollectItemProperties. The
 * constructor that takes a parent links the item to it and appends the item to the parent's Items.
 * LoadState then overwrites the fields and marks the parent modified, so Parent must already be
 * set. Static helpers turn any two corners into a rectangle with non-negative width and height,
 * and Normalize applies this to the item itself.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace TalriZa.Model
{
	[XmlInclude(typeof(CollectItemReading))]
	public class CollectItemBase : IDisposable, IChildItem<CustomCollect>
	{
		private CustomCollect parent;

		/// <summary>
		/// Leaves Parent null and the item outside any collection; both anchors keep the zero value
		/// of their enum types.
		/// </summary>
		public CollectItemBase()
		{

		}

		/// <summary>
		/// Sets both anchors to Resize and registers the item in parent.Items; a null parent throws
		/// at the Add call.
		/// </summary>
		public CollectItemBase(CustomCollect parent)
		{
			horizontalAnchor = HorizontalAnchors.Resize;
			verticalAnchor = VerticalAnchors.Resize;

			this.parent = parent;

			parent.Items.Add(this);
		}

		~CollectItemBase()
		{
			Dispose(false);
		}

		public virtual bool Editable
		{
			get { return false; }
		}

		public virtual bool Editing
		{
			get { return false; }
		}

		public float Height
		{
			get { return height; }
			set { height = value; }
		}

		public HorizontalAnchors HorizontalAnchor
		{
			get { return horizontalAnchor; }
			set { horizontalAnchor = value; }
		}

		public float MidHeight
		{
			get { return height; }
			// Changes the height while keeping the vertical centre fixed: with y 10 and height 20
			// (centre 20), setting 10 moves y to 15, so the centre stays at 20.
			set
			{
				y += height / 2 - value / 2;
				height = value;
			}
		}

		public float MidWidth
		{
			get { return width; }
			set
			{
				x += width / 2 - value / 2;
				width = value;
			}
		}

		public float MidX
		{
			get { return x + width / 2; }
			// Moves x so that x + width / 2 equals the value; width is unchanged.
			set { x = value - width / 2; }
		}

		public float MidY
		{
			get { return y + height / 2; }
			set { y = value - height / 2; }
		}

		[XmlIgnore]
		public CustomCollect Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		[XmlIgnore]
		public RectangleF Rectangle
		{
			get { return new RectangleF(x, y, width, height); }
			set { x = value.X; y = value.Y; width = value.Width; height = value.Height; }
		}

		public VerticalAnchors VerticalAnchor
		{
			get { return verticalAnchor; }
			set { verticalAnchor = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public float Width
		{
			get { return width; }
			set { width = value; }
		}

		public float X
		{
			get { return x; }
			set { x = value; }
		}

		public float Y
		{
			get { return y; }
			set { y = value; }
		}
		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		public static RectangleF GetNormalizedRectangle(RectangleF r)
		{
			return GetNormalizedRectangle(r.X, r.Y, r.X + r.Width, r.Y + r.Height);
		}

		public static RectangleF GetNormalizedRectangle(PointF p1, PointF p2)
		{
			return GetNormalizedRectangle(p1.X, p1.Y, p2.X, p2.Y);
		}

		/// <summary>
		/// Swaps coordinates so the first pair is the top-left corner: for (30, 40, 10, 5) the
		/// result is X 10, Y 5, Width 20, Height 35.
		/// </summary>
		public static RectangleF GetNormalizedRectangle(float x1, float y1, float x2, float y2)
		{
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

		public virtual void LoadState(CollectItemStateInfo state)
		{
			// Missing keys fall back to origin, 100 by 100, Left and Top anchors, and visible;
			// these anchors differ from the Resize anchors set by the parenting constructor.
			x = state.Load(CollectItemProperties.X, 0f);
			y = state.Load(CollectItemProperties.Y, 0f);
			width = state.Load(CollectItemProperties.Width, 100f);
			height = state.Load(CollectItemProperties.Height, 100f);
			horizontalAnchor = state.Load(CollectItemProperties.HorizontalAnchor, HorizontalAnchors.Left);
			verticalAnchor = state.Load(CollectItemProperties.VerticalAnchor, VerticalAnchors.Top);
			visible = state.Load(CollectItemProperties.Visible, true);

			Parent.Modified = true;
		}

		public virtual void Normalize()
		{
			// A negative Width or Height becomes positive, with X or Y moved to the smaller edge,
			// so the covered area is unchanged.
			Rectangle = GetNormalizedRectangle(Rectangle);
		}

		public virtual CollectItemStateInfo SaveState()
		{
			CollectItemStateInfo state = new CollectItemStateInfo(20);

			// Writes the same keys that LoadState reads, so the two must be kept in step when a
			// property is added.
			state.Save(CollectItemProperties.X, x);
			state.Save(CollectItemProperties.Y, y);
			state.Save(CollectItemProperties.Width, width);
			state.Save(CollectItemProperties.Height, height);
			state.Save(CollectItemProperties.HorizontalAnchor, horizontalAnchor);
			state.Save(CollectItemProperties.VerticalAnchor, verticalAnchor);
			state.Save(CollectItemProperties.Visible, visible);

			return state;
		}

		/// <summary>
		/// Releases nothing here; Dispose and the finalizer both route to this method, with
		/// disposing true only from Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		private float height;

		private HorizontalAnchors horizontalAnchor;

		private VerticalAnchors verticalAnchor;
		/// <summary>
		/// Starts true, so items made by either constructor are visible until told otherwise.
		/// </summary>
		private bool visible = true;

		private float width;

		private float x;

		private float y;
	}
}
