// Replacement for the FlexCel (TMS) Excel API, written from its callers in TalriZa; files are written with NPOI.
using System.Drawing;

namespace FlexCel.Core
{
    public enum TFlxPatternStyle
    {
        None,
        Solid
    }

    public enum TFlxBorderStyle
    {
        None,
        Medium
    }

    public enum THFlxAlignment
    {
        general,
        left,
        right
    }

    public enum TVFlxAlignment
    {
        bottom,
        top
    }

    /// <summary>The colours the callers fill cells with.</summary>
    public static class Colors
    {
        public static readonly Color LightYellow = Color.FromArgb(255, 255, 224);
        public static readonly Color White = Color.FromArgb(255, 255, 255);
    }

    public static class TFlxNumberFormat
    {
        /// <summary>Date and time shown in the reader's regional format (Excel's built-in format 22).</summary>
        public static string RegionalDateTimeString
        {
            get
            {
                return "m/d/yy h:mm";
            }
        }
    }

    public class TFlxFillPattern
    {
        public TFlxPatternStyle Pattern;
        public Color FgColor = Color.Empty;
    }

    public class TFlxOneBorder
    {
        public TFlxBorderStyle Style;
    }

    public class TFlxBorders
    {
        public TFlxOneBorder Left = new TFlxOneBorder();
        public TFlxOneBorder Right = new TFlxOneBorder();
        public TFlxOneBorder Top = new TFlxOneBorder();
        public TFlxOneBorder Bottom = new TFlxOneBorder();
    }

    /// <summary>
    /// A cell format (an XF). ExcelFile.GetDefaultFormat hands out a fresh copy, so callers may change it
    /// freely; AddFormat and SetCellFormat store copies.
    /// </summary>
    public class TFlxFormat
    {
        public TFlxFillPattern FillPattern = new TFlxFillPattern();
        public TFlxBorders Borders = new TFlxBorders();
        public bool WrapText;
        public THFlxAlignment HAlignment;
        public TVFlxAlignment VAlignment;
        public string Format = "General";

        internal TFlxFormat Clone()
        {
            TFlxFormat copy = new TFlxFormat();
            copy.FillPattern.Pattern = FillPattern.Pattern;
            copy.FillPattern.FgColor = FillPattern.FgColor;
            copy.Borders.Left.Style = Borders.Left.Style;
            copy.Borders.Right.Style = Borders.Right.Style;
            copy.Borders.Top.Style = Borders.Top.Style;
            copy.Borders.Bottom.Style = Borders.Bottom.Style;
            copy.WrapText = WrapText;
            copy.HAlignment = HAlignment;
            copy.VAlignment = VAlignment;
            copy.Format = Format;
            return copy;
        }

        /// <summary>A text that is equal for two formats exactly when all their members are equal.</summary>
        internal string Key()
        {
            return string.Join("|", FillPattern.Pattern, FillPattern.FgColor.IsEmpty ? "auto" : FillPattern.FgColor.ToArgb().ToString(),
                Borders.Left.Style, Borders.Right.Style, Borders.Top.Style, Borders.Bottom.Style,
                WrapText, HAlignment, VAlignment, Format ?? "");
        }
    }

    /// <summary>Says which members of a TFlxFormat SetCellFormat copies onto each cell; the others are kept.</summary>
    public class TFlxApplyFormat
    {
        public class TFillPatternApply
        {
            public bool Pattern;
            public bool FgColor;
        }

        public class TBordersApply
        {
            public bool Left;
            public bool Right;
            public bool Top;
            public bool Bottom;
        }

        public TFillPatternApply FillPattern = new TFillPatternApply();
        public TBordersApply Borders = new TBordersApply();
        public bool WrapText;
        public bool HAlignment;
        public bool VAlignment;
        public bool Format;

        public void SetAllMembers(bool value)
        {
            FillPattern.Pattern = value;
            FillPattern.FgColor = value;
            Borders.Left = value;
            Borders.Right = value;
            Borders.Top = value;
            Borders.Bottom = value;
            WrapText = value;
            HAlignment = value;
            VAlignment = value;
            Format = value;
        }

        /// <summary>Returns a copy of target with the members this mask selects taken from source.</summary>
        internal TFlxFormat Merge(TFlxFormat target, TFlxFormat source)
        {
            TFlxFormat result = target.Clone();
            if (FillPattern.Pattern)
            {
                result.FillPattern.Pattern = source.FillPattern.Pattern;
            }
            if (FillPattern.FgColor)
            {
                result.FillPattern.FgColor = source.FillPattern.FgColor;
            }
            if (Borders.Left)
            {
                result.Borders.Left.Style = source.Borders.Left.Style;
            }
            if (Borders.Right)
            {
                result.Borders.Right.Style = source.Borders.Right.Style;
            }
            if (Borders.Top)
            {
                result.Borders.Top.Style = source.Borders.Top.Style;
            }
            if (Borders.Bottom)
            {
                result.Borders.Bottom.Style = source.Borders.Bottom.Style;
            }
            if (WrapText)
            {
                result.WrapText = source.WrapText;
            }
            if (HAlignment)
            {
                result.HAlignment = source.HAlignment;
            }
            if (VAlignment)
            {
                result.VAlignment = source.VAlignment;
            }
            if (Format)
            {
                result.Format = source.Format;
            }
            return result;
        }
    }
}
