/*
 * Draws a check box whose state is stored as a report field holding "1" or "0" rather than in the
 * item itself. In viewing mode the box is only shaded as editable. Otherwise a checked box is
 * drawn as an X, and Initial supplies the field's starting value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OxyPlot;
using TalriZa.Portable;
using System.Globalization;

namespace TalriZa.Model
{
	public class ReportItemCheckBox : ReportItemBox
	{
		const string FieldPrefix = "CheckBox";

		public ReportItemCheckBox()
		{
		}

		public ReportItemCheckBox(ReportPage parent) : base(parent)
		{
		}

		public XmlColor CheckColor { get; set; }

		/// <summary>
		/// The state is not serialized with the item. It is read from and written to the report's
		/// field values under FieldName.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool Checked
		{
			get => Parent.ParentReport.GetFieldText(FieldName) == Convert.ToInt32(true).ToString(CultureInfo.InvariantCulture);
			set
			{
				Parent.ParentReport.SetFieldValue(FieldName, Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture));
			}
		}

		public string FieldName { get; set; }
		public string Hint { get; set; }
		public bool Initial { get; set; }

		public override bool Editable => true;

		public override void Draw(IPDFRenderContext gr)
		{
			base.Draw(gr);

			var r = GetNormalizedRectangle(Rectangle);

			if (Parent.ParentReport.ViewMode == ViewModes.Viewing)
			{
				// In viewing mode, the box is only shown as an editable area. The check mark is
				// drawn in other modes.
				gr.FillRectangle(r.ToOxyRect(), EditableColor);
			}
			else
			{
				if (Checked)
				{
					var pen = new OxyPen(CheckColor.OxyColor, 0.5);

					// The two diagonals form an X across the whole rectangle.
					gr.DrawLine(r.X, r.Y, r.Right, r.Bottom, pen, false);
					gr.DrawLine(r.Right, r.Y, r.X, r.Bottom, pen, false);
				}
			}
		}

		public override void GetFieldInitialValues()
		{
			Checked = Initial;
		}

		public override void GetFieldNames(List<string> fields)
		{
			// The field is added only once, even when several items share it.
			if (fields.IndexOf(FieldName) == -1)
				fields.Add(FieldName);
		}

		public override bool UsesFieldName(string fieldName)
		{
			return fieldName == FieldName;
		}
	}
}
