using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace TalriZa.Model
{
    /// <summary>
    /// A form field laid over a report page in the preview: its area is in the page's
    /// millimetres, PageIndex is zero-based. The PdfView edits the value, ValueUpdated tells the
    /// page model, which writes it back into a report with UpdateTemplate.
    /// </summary>
    public abstract class Editable
    {
        protected Editable(string name, int pageIndex, RectangleF area)
        {
            Name = name;
            PageIndex = pageIndex;
            Area = area;
        }

        public string Name { get; }

        public int PageIndex { get; }

        public RectangleF Area { get; }

        /// <summary>
        /// Raised when an edit changes the value; storing the same value again raises nothing.
        /// </summary>
        public event EventHandler ValueUpdated;

        protected void OnValueUpdated()
        {
            ValueUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the value into the report's field of the same name.
        /// </summary>
        public abstract void UpdateTemplate(CustomReport report);

        public abstract void Render(IEditableDraw draw);

        /// <summary>
        /// Draws one line of text 1 mm in from the left, centred in the area's height.
        /// </summary>
        protected void RenderText(IEditableDraw draw, string text, float fontSize)
        {
            var size = draw.MeasureString(text, fontSize);
            draw.DrawString(Area.X + 1, Area.Y + Area.Height / 2 - size.Height / 2, text, fontSize);
        }
    }

    /// <summary>
    /// The text kinds: the value is the field's stored text.
    /// </summary>
    public abstract class EditableValue : Editable
    {
        string _value;

        protected EditableValue(string name, int pageIndex, RectangleF area, string value, float fontSize) : base(name, pageIndex, area)
        {
            _value = value ?? "";
            FontSize = fontSize;
        }

        public float FontSize { get; }

        public string Value
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnValueUpdated();
            }
        }

        public override void UpdateTemplate(CustomReport report)
        {
            report.SetFieldValue(Name, Value);
        }

        public override void Render(IEditableDraw draw)
        {
            RenderText(draw, Value, FontSize);
        }
    }

    public class EditableText : EditableValue
    {
        public EditableText(string name, int pageIndex, RectangleF area, string value, float fontSize) : base(name, pageIndex, area, value, fontSize)
        {
        }
    }

    public class EditableMultilineText : EditableValue
    {
        public EditableMultilineText(string name, int pageIndex, RectangleF area, string value, float fontSize) : base(name, pageIndex, area, value, fontSize)
        {
        }

        /// <summary>
        /// Lines go down from the top of the area; those that would pass its bottom are left out.
        /// </summary>
        public override void Render(IEditableDraw draw)
        {
            var y = Area.Y + 1;
            foreach (var line in Value.Replace("\r\n", "\n").Split('\n'))
            {
                var height = draw.MeasureString(line.Length == 0 ? " " : line, FontSize).Height;
                if (y + height > Area.Bottom)
                    break;
                draw.DrawString(Area.X + 1, y, line, FontSize);
                y += height * 1.2f;
            }
        }
    }

    /// <summary>
    /// A number typed in the current culture; the report keeps it as a number with its decimal
    /// places and unit, or as text when it does not parse.
    /// </summary>
    public class EditableNumber : EditableValue
    {
        public EditableNumber(string name, int pageIndex, RectangleF area, string value, float fontSize, string unit, int decimalPoints) : base(name, pageIndex, area, ToCurrentCulture(value), fontSize)
        {
            Unit = unit;
            DecimalPoints = decimalPoints;
        }

        public string Unit { get; }

        public int DecimalPoints { get; }

        static string ToCurrentCulture(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number.ToString(CultureInfo.CurrentCulture) : value;
        }

        public override void UpdateTemplate(CustomReport report)
        {
            if (double.TryParse(Value, NumberStyles.Float, CultureInfo.CurrentCulture, out var number))
                report.SetFieldValue(Name, number, DecimalPoints, Unit);
            else
                report.SetFieldValue(Name, Value);
        }

        public override void Render(IEditableDraw draw)
        {
            var text = Value;
            if (double.TryParse(Value, NumberStyles.Float, CultureInfo.CurrentCulture, out var number))
            {
                text = DecimalPoints < 0 ? number.ToString(CultureInfo.CurrentCulture) : number.ToString("F" + DecimalPoints, CultureInfo.CurrentCulture);
                if (!string.IsNullOrEmpty(Unit))
                    text += " " + Unit;
            }
            RenderText(draw, text, FontSize);
        }
    }

    /// <summary>
    /// The date and time kinds: Value holds the round-trip ("o") text the editors store.
    /// </summary>
    public abstract class EditableDateTimeValue : EditableValue
    {
        readonly FieldValueDateTimeType _type;

        protected EditableDateTimeValue(string name, int pageIndex, RectangleF area, string value, float fontSize, FieldValueDateTimeType type) : base(name, pageIndex, area, value, fontSize)
        {
            _type = type;
        }

        /// <summary>
        /// Null while the value is empty or not a date.
        /// </summary>
        public DateTime? DateTimeValue
        {
            get
            {
                if (DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value))
                    return value;
                return null;
            }
        }

        public override void UpdateTemplate(CustomReport report)
        {
            if (DateTimeValue.HasValue)
                report.SetFieldValue(Name, DateTimeValue.Value, _type);
            else
                report.SetFieldValue(Name, Value);
        }

        public override void Render(IEditableDraw draw)
        {
            if (DateTimeValue.HasValue)
                RenderText(draw, new FieldValue(DateTimeValue.Value, _type).GetText(), FontSize);
        }
    }

    public class EditableDateTime : EditableDateTimeValue
    {
        public EditableDateTime(string name, int pageIndex, RectangleF area, string value, float fontSize) : base(name, pageIndex, area, value, fontSize, FieldValueDateTimeType.Both)
        {
        }
    }

    public class EditableDate : EditableDateTimeValue
    {
        public EditableDate(string name, int pageIndex, RectangleF area, string value, float fontSize) : base(name, pageIndex, area, value, fontSize, FieldValueDateTimeType.Date)
        {
        }
    }

    public class EditableTime : EditableDateTimeValue
    {
        public EditableTime(string name, int pageIndex, RectangleF area, string value, float fontSize) : base(name, pageIndex, area, value, fontSize, FieldValueDateTimeType.Time)
        {
        }
    }

    public class EditableDropDown : EditableValue
    {
        public EditableDropDown(string name, int pageIndex, RectangleF area, List<string> options, string value, float fontSize) : base(name, pageIndex, area, value, fontSize)
        {
            Options = options;
        }

        public List<string> Options { get; }
    }

    public class EditableDropDownAndText : EditableValue
    {
        public EditableDropDownAndText(string name, int pageIndex, RectangleF area, List<string> options, string value, float fontSize) : base(name, pageIndex, area, value, fontSize)
        {
            Options = options;
        }

        public List<string> Options { get; }
    }

    /// <summary>
    /// Checked is stored in the field as "1", unchecked as "0", as ReportItemCheckBox reads it.
    /// </summary>
    public class EditableCheckBox : Editable
    {
        bool _checked;

        public EditableCheckBox(string name, int pageIndex, RectangleF area, string value) : base(name, pageIndex, area)
        {
            _checked = value == Convert.ToInt32(true).ToString(CultureInfo.InvariantCulture);
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                OnValueUpdated();
            }
        }

        public override void UpdateTemplate(CustomReport report)
        {
            report.SetFieldValue(Name, Convert.ToInt32(Checked).ToString(CultureInfo.InvariantCulture));
        }

        public override void Render(IEditableDraw draw)
        {
            if (Checked)
                RenderCross(this, draw);
        }

        internal static void RenderCross(Editable editable, IEditableDraw draw)
        {
            var r = editable.Area;
            draw.DrawLine(r.X, r.Y, r.Right, r.Bottom);
            draw.DrawLine(r.Right, r.Y, r.X, r.Bottom);
        }
    }

    /// <summary>
    /// One option of a group sharing a field: it is checked while the field holds its value.
    /// As with ReportItemRadioButton, unchecking does nothing; choosing another option does it.
    /// </summary>
    public class EditableRadioButton : Editable
    {
        string _value;

        public EditableRadioButton(string name, int pageIndex, RectangleF area, string radioValue, string value) : base(name, pageIndex, area)
        {
            RadioValue = radioValue;
            _value = value;
        }

        public string RadioValue { get; }

        public bool Checked
        {
            get => _value == RadioValue;
            set
            {
                if (!value || Checked)
                    return;
                _value = RadioValue;
                OnValueUpdated();
            }
        }

        public override void UpdateTemplate(CustomReport report)
        {
            if (Checked)
                report.SetFieldValue(Name, RadioValue);
        }

        public override void Render(IEditableDraw draw)
        {
            if (Checked)
                EditableCheckBox.RenderCross(this, draw);
        }
    }

    /// <summary>
    /// A picture field; the report keeps the picture as base64 text.
    /// </summary>
    public class EditableChangeableImage : Editable
    {
        byte[] _imageData;

        public EditableChangeableImage(string name, int pageIndex, RectangleF area, ImageAlign horizontalAlignment, ImageAlign verticalAlignment, string value) : base(name, pageIndex, area)
        {
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
            _imageData = string.IsNullOrEmpty(value) ? new byte[0] : Convert.FromBase64String(value);
        }

        public ImageAlign HorizontalAlignment { get; }

        public ImageAlign VerticalAlignment { get; }

        public byte[] ImageData
        {
            get => _imageData;
            set
            {
                if (_imageData == value)
                    return;
                _imageData = value ?? new byte[0];
                OnValueUpdated();
            }
        }

        public override void UpdateTemplate(CustomReport report)
        {
            report.SetFieldValue(Name, Convert.ToBase64String(ImageData));
        }

        public override void Render(IEditableDraw draw)
        {
            draw.DrawImage(Area.X, Area.Y, Area.Width, Area.Height, ImageData, HorizontalAlignment, VerticalAlignment);
        }
    }
}
