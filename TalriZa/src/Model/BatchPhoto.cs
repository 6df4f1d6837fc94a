namespace TalriZa.Model
{
    /// <summary>
    /// A photo kept with a batch: the picture's bytes, its name and comment, its place among the
    /// batch's photos and the modified counter it was last changed at.
    /// </summary>
    public class BatchPhoto
    {
        public BatchPhoto(byte[] image, string name, string comment, int position, int modified)
        {
            Image = image;
            Name = name;
            Comment = comment;
            Position = position;
            Modified = modified;
        }

        public byte[] Image { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public int Position { get; set; }

        public int Modified { get; set; }
    }

    /// <summary>
    /// The key of a column header value: the column and the header's name.
    /// </summary>
    public sealed class ColumnHeaderTuple : System.IEquatable<ColumnHeaderTuple>
    {
        public ColumnHeaderTuple(int column, string description)
        {
            Column = column;
            Description = description;
        }

        public int Column { get; }

        public string Description { get; }

        public bool Equals(ColumnHeaderTuple other) => other != null && other.Column == Column && other.Description == Description;

        public override bool Equals(object obj) => Equals(obj as ColumnHeaderTuple);

        public override int GetHashCode() => System.HashCode.Combine(Column, Description);
    }

    public class PdfIndexed : BaseIndexed
    {
    }

    /// <summary>
    /// What the summary reports pass to the label getters, whose argument is the modified counter
    /// after which labels are listed: every label is wanted, so both are 0.
    /// </summary>
    public static class LabelTypes
    {
        public const int BatchLabels = 0;

        public const int LabelsAndProjects = 0;
    }
}
