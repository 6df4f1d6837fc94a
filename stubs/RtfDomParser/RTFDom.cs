// Replacement for the RtfDomParser library's API, written from its callers.
namespace RtfDomParser
{
    using System.Collections.ObjectModel;
    using System.Drawing;

    /// <summary>
    /// A node of the RTF DOM; adding it to another node's Elements sets its Parent.
    /// </summary>
    public abstract class RTFDomElement
    {
        protected RTFDomElement()
        {
            Elements = new RTFDomElementList(this);
        }

        public RTFDomElementList Elements { get; }

        public RTFDomElement Parent { get; internal set; }
    }

    /// <summary>
    /// The children of an element (foreach, Count, indexer, IndexOf); keeps each child's Parent in step.
    /// </summary>
    public class RTFDomElementList : Collection<RTFDomElement>
    {
        private readonly RTFDomElement _owner;

        internal RTFDomElementList(RTFDomElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, RTFDomElement item)
        {
            base.InsertItem(index, item);
            item.Parent = _owner;
        }

        protected override void SetItem(int index, RTFDomElement item)
        {
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = _owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.Parent = null;
            }

            base.ClearItems();
        }
    }

    /// <summary>
    /// A paragraph; its text runs and line breaks are its children.
    /// </summary>
    public class RTFDomParagraph : RTFDomElement
    {
        public RTFParagraphFormat Format { get; set; } = new RTFParagraphFormat();
    }

    /// <summary>
    /// A run of text sharing one character format.
    /// </summary>
    public class RTFDomText : RTFDomElement
    {
        public string Text { get; set; } = string.Empty;

        public RTFTextFormat Format { get; set; } = new RTFTextFormat();
    }

    /// <summary>
    /// A line break inside a paragraph (\line).
    /// </summary>
    public class RTFDomLineBreak : RTFDomElement
    {
    }

    public class RTFParagraphFormat
    {
        public RTFAlignment Align { get; set; } = RTFAlignment.Left;
    }

    /// <summary>
    /// Character format of a text run. FontSize is in points (\fs is half-points); the default is
    /// RTF's 12 pt and black (the automatic colour).
    /// </summary>
    public class RTFTextFormat
    {
        public bool Bold { get; set; }

        public float FontSize { get; set; } = 12;

        public Color TextColor { get; set; } = Color.Black;

        public bool Hidden { get; set; }

        internal bool SameAs(RTFTextFormat other)
        {
            return Bold == other.Bold && FontSize == other.FontSize && Hidden == other.Hidden && TextColor.ToArgb() == other.TextColor.ToArgb();
        }
    }
}
