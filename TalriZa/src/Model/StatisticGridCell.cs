namespace TalriZa.Model
{
    /// <summary>
    /// The class detailing an instance of a grid cell
    /// </summary>
    public class StatisticGridCell
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="row">the row index</param>
        /// <param name="column">the column index</param>
        /// <param name="link">the link index</param>
        public StatisticGridCell(int row, int column, int link)
        {
            // Row and Column are grid positions, and Link is an index into the report's link list.
            this.Row = row;
            this.Column = column;
            this.Link = link;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StatisticGridCell()
        {
        }

        /// <summary>
        /// Gets or sets the column index of the cell
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Gets or sets the link index of the cell
        /// </summary>
        public int Link { get; set; }

        /// <summary>
        /// Gets or sets the row index of the cell
        /// </summary>
        public int Row { get; set; }
    }
}
