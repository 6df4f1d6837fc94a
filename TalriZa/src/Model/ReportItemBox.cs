using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using OxyPlot;

namespace TalriZa.Model
{
	/// <summary>
	/// A report item in a box whose sides, chosen by Border, are drawn in LineColor.
	/// </summary>
	public class ReportItemBox : ReportItemBase
	{
		public ReportItemBox()
		{
		}

		public ReportItemBox(ReportPage parent) : base(parent)
		{
		}

		public Borders Border { get; set; } = Borders.All;

		public XmlColor LineColor { get; set; } = XmlColor.FromRgb(0, 0, 0);

		public override void Draw(IPDFRenderContext gr)
		{
			base.Draw(gr);

			var r = GetNormalizedRectangle(Rectangle);
			var pen = new OxyPen(LineColor.OxyColor, 0.5);
			if ((Border & Borders.Left) != 0)
				gr.DrawLine(r.Left, r.Top, r.Left, r.Bottom, pen, false);
			if ((Border & Borders.Right) != 0)
				gr.DrawLine(r.Right, r.Top, r.Right, r.Bottom, pen, false);
			if ((Border & Borders.Top) != 0)
				gr.DrawLine(r.Left, r.Top, r.Right, r.Top, pen, false);
			if ((Border & Borders.Bottom) != 0)
				gr.DrawLine(r.Left, r.Bottom, r.Right, r.Bottom, pen, false);
		}

		/// <summary>
		/// Fits a picture of the given size into the box, keeping its proportions, and places it by
		/// the alignments; Resize stretches that direction to the box.
		/// </summary>
		protected RectangleF FitImage(SizeF size, ImageAlign horizontal, ImageAlign vertical)
		{
			var r = GetNormalizedRectangle(Rectangle);
			if (size.Width <= 0 || size.Height <= 0)
				return r;

			var scale = Math.Min(r.Width / size.Width, r.Height / size.Height);
			var width = horizontal == ImageAlign.Resize ? r.Width : size.Width * scale;
			var height = vertical == ImageAlign.Resize ? r.Height : size.Height * scale;
			var x = horizontal == ImageAlign.Center ? r.X + r.Width / 2 - width / 2 : horizontal == ImageAlign.Far ? r.Right - width : r.X;
			var y = vertical == ImageAlign.Center ? r.Y + r.Height / 2 - height / 2 : vertical == ImageAlign.Far ? r.Bottom - height : r.Y;
			return new RectangleF(x, y, width, height);
		}
	}

	/// <summary>
	/// A picture from the report's image cache, found by its signature.
	/// </summary>
	public class ReportItemImage : ReportItemBox
	{
		public ReportItemImage()
		{
			Border = Borders.None;
		}

		public ReportItemImage(ReportPage parent) : base(parent)
		{
			Border = Borders.None;
		}

		public string ImageSignature { get; set; } = "";

		public ImageAlign HorizontalAlignment { get; set; } = ImageAlign.Center;

		public ImageAlign VerticalAlignment { get; set; } = ImageAlign.Center;

		public override void Draw(IPDFRenderContext gr)
		{
			base.Draw(gr);

			if (Parent.ParentReport.ImageCache.TryGetValue(ImageSignature ?? "", out var image))
			{
				image.Draw(gr, FitImage(image.GetSize(gr), HorizontalAlignment, VerticalAlignment));
			}
		}

		public override bool UsesImage(string signature)
		{
			return signature == ImageSignature;
		}
	}

	/// <summary>
	/// A field that the report's user fills in: its text in the field's format, or the editable
	/// area while the report is being filled in.
	/// </summary>
	public class ReportItemTextBox : ReportItemBox
	{
		public ReportItemTextBox()
		{
		}

		public ReportItemTextBox(ReportPage parent) : base(parent)
		{
		}

		public string FieldName { get; set; } = "";

		public string Hint { get; set; }

		public float FontSize { get; set; } = 8;

		public XmlColor FontColor { get; set; } = XmlColor.FromRgb(0, 0, 0);

		public TextBoxFormats Format { get; set; } = TextBoxFormats.Text;

		public int DecimalPoints { get; set; } = -1;

		/// <summary>
		/// The choices of a drop-down field.
		/// </summary>
		public List<string> Options { get; set; } = new List<string>();

		public override bool Editable => true;

		public override void Draw(IPDFRenderContext gr)
		{
			base.Draw(gr);

			var r = GetNormalizedRectangle(Rectangle);
			if (Parent.ParentReport.ViewMode == ViewModes.Viewing)
			{
				gr.FillRectangle(r.ToOxyRect(), EditableColor);
				return;
			}

			var text = Parent.ParentReport.ViewMode == ViewModes.Designing ? FieldName : Parent.ParentReport.GetFieldText(FieldName);
			var size = gr.MeasureText(text, null, FontSize, 400);
			gr.DrawClippedText(r.ToOxyRect(), new ScreenPoint(r.X + 1, r.Y + r.Height / 2 - size.Height / 2), text, FontColor.OxyColor, null, FontSize, 400);
		}

		public override void GetFieldNames(List<string> fields)
		{
			if (fields.IndexOf(FieldName) == -1)
				fields.Add(FieldName);
		}

		public override void RenameField(string oldName, string newName)
		{
			if (FieldName == oldName)
				FieldName = newName;
		}

		public override bool UsesFieldName(string fieldName)
		{
			return fieldName == FieldName;
		}
	}

	/// <summary>
	/// A picture field: the picture the user chose, kept in the field as base64.
	/// </summary>
	public class ReportItemChangeableImage : ReportItemImage
	{
		public ReportItemChangeableImage()
		{
		}

		public ReportItemChangeableImage(ReportPage parent) : base(parent)
		{
		}

		public string FieldName { get; set; } = "";

		public override bool Editable => true;

		public override void Draw(IPDFRenderContext gr)
		{
			var r = GetNormalizedRectangle(Rectangle);
			var value = Parent.ParentReport.GetFieldValue(FieldName);
			if (Parent.ParentReport.ViewMode == ViewModes.Viewing || string.IsNullOrEmpty(value))
			{
				if (Parent.ParentReport.ViewMode != ViewModes.Printing)
					gr.FillRectangle(r.ToOxyRect(), EditableColor);
				return;
			}

			var image = new TalriZaBitmapImage(Convert.FromBase64String(value));
			image.Draw(gr, FitImage(image.GetSize(gr), HorizontalAlignment, VerticalAlignment));
		}

		public override void GetFieldNames(List<string> fields)
		{
			if (fields.IndexOf(FieldName) == -1)
				fields.Add(FieldName);
		}

		public override void RenameField(string oldName, string newName)
		{
			if (FieldName == oldName)
				FieldName = newName;
		}

		public override bool UsesFieldName(string fieldName)
		{
			return fieldName == FieldName;
		}
	}

	/// <summary>
	/// Shows a calculation over other links.
	/// </summary>
	public class ReportItemCalculationLink : ReportItemLink
	{
		public ReportItemCalculationLink()
		{
		}

		public ReportItemCalculationLink(ReportPage parent) : base(parent)
		{
		}
	}
}
