/*
 * A radio button bound to a named report field. It is checked while the field's text equals this
 * button's Value, and checking it writes Value into the field. Buttons sharing a FieldName with
 * different Values therefore act as one group. Initial sets the starting state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OxyPlot;

namespace TalriZa.Model
{
    public class ReportItemRadioButton : ReportItemBox
    {
        private const string FieldPrefix = "RadioButton";
        private const string ValuePrefix = "Value";
        public ReportItemRadioButton()
        {
        }

        public ReportItemRadioButton(ReportPage parent)
            : base(parent)
        {
        }

        public XmlColor CheckColor { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool Checked
        {
            get
            {
                // Compares as strings, so only an exact match of the field text checks the button.
                return Parent.ParentReport.GetFieldText(FieldName) == Value;
            }
            set
            {
                // Setting false does nothing; the button becomes unchecked only when another value
                // is written to the field.
                if (value)
                {
                    Parent.ParentReport.SetFieldValue(FieldName, Value);
                }
            }
        }

        public string FieldName { get; set; }

        public string Hint { get; set; }

        public bool Initial { get; set; }

        public string Value { get; set; }

        public override bool Editable
        {
            get { return true; }
        }

        public override void Draw(OxyPlot.IPDFRenderContext gr)
        {
            base.Draw(gr);
            RectangleF dr = ReportItemBase.GetNormalizedRectangle(Rectangle);
            // While the report is filled in only the editable area is filled; the check cross is
            // drawn in the other modes.
            if (Parent.ParentReport.ViewMode == ViewModes.Viewing)
            {
                gr.FillRectangle(dr.ToOxyRect(), ReportItemBase.EditableColor);
                return;
            }
            if (Checked)
            {
                OxyPlot.OxyPen cp = new OxyPlot.OxyPen(CheckColor.OxyColor, 0.5, OxyPlot.LineStyle.Solid, OxyPlot.LineJoin.Miter);
                gr.DrawLine(dr.X, dr.Y, dr.Right, dr.Bottom, cp, false);
                gr.DrawLine(dr.Right, dr.Y, dr.X, dr.Bottom, cp, false);
            }
        }

        public override void GetFieldInitialValues()
        {
            // An Initial of false leaves the field untouched, so another button in the group can
            // set the start value.
            Checked = Initial;
        }

        public override void GetFieldNames(List<string> fields)
        {
            // Several buttons share one field, so the name is added only once.
            if (fields.IndexOf(FieldName) == -1)
            {
                fields.Add(FieldName);
            }
        }

        public override bool UsesFieldName(string fieldName)
        {
            return fieldName == FieldName;
        }
    }
}
