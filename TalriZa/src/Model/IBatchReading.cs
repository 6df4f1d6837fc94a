using TalriZa.Extensions;
using SQLitePCL.pretty;
using System;

namespace TalriZa.Model
{
    /// <summary>
    /// IBatchReading
    /// </summary>
    public interface IBatchReading
    {
        /// <summary>
        /// Gets or sets the <see cref="System.Double"/> with the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="System.Double"/>.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        double this[int index] { get; set; }
        /// <summary>
        /// Gets the batch.
        /// </summary>
        /// <value>
        /// The batch.
        /// </value>
        Batch Batch { get; }
        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        XmlColor Color { get; set; }
        /// <summary>
        /// Gets the column count.
        /// </summary>
        /// <value>
        /// The column count.
        /// </value>
        int ColumnCount { get; }
        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        string Comment { get; set; }
        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        /// <value>
        /// The comments.
        /// </value>
        Comments Comments { get; set; }
        /// <summary>
        /// Gets or sets the database comment.
        /// </summary>
        /// <value>
        /// The database comment.
        /// </value>
        string DBComment { get; set; }
        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        /// <value>
        /// The flags.
        /// </value>
        BatchReadingFlags Flags { get; set; }
        /// <summary>
        /// Gets a value indicating whether this instance has location.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has location; otherwise, <c>false</c>.
        /// </value>
        bool HasLocation { get; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has time.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has time; otherwise, <c>false</c>.
        /// </value>
        bool HasTime { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has xvalue.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has xvalue; otherwise, <c>false</c>.
        /// </value>
        bool HasXvalue { get; set; }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        int Id { get; set; }
        /// <summary>
        /// Gets a value indicating whether [include in statistics].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include in statistics]; otherwise, <c>false</c>.
        /// </value>
        bool IncludeInStats { get; }
        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>
        /// The latitude.
        /// </value>
        double Latitude { get; set; }
        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>
        /// The longitude.
        /// </value>
        double Longitude { get; set; }
        /// <summary>
        /// Gets or sets the modified.
        /// </summary>
        /// <value>
        /// The modified.
        /// </value>
        int Modified { get; set; }
        /// <summary>
        /// Gets the ole automation date.
        /// </summary>
        /// <value>
        /// The ole automation date.
        /// </value>
        double OleAutomationDate { get; }
        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        DateTime Time { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        string Type { get; set; }
        /// <summary>
        /// Gets or sets the x value.
        /// </summary>
        /// <value>
        /// The x value.
        /// </value>
        double XValue { get; set; }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        object Clone();
        /// <summary>
        /// Gets the raw.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        object GetRaw(int index);
        /// <summary>
        /// Determines whether [is outside limits] [the specified column].
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>
        ///   <c>true</c> if [is outside limits] [the specified column]; otherwise, <c>false</c>.
        /// </returns>
        bool IsOutsideLimits(int column);
        /// <summary>
        /// Sets the raw.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="data">The data.</param>
        void SetRaw(int index, ISQLiteValue data);
        /// <summary>
        /// Stores the entered value.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="valueString">The value string.</param>
        /// <returns></returns>
        bool StoreEnteredValue(int column, string valueString);
        /// <summary>
        /// Converts to displaystring.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns></returns>
        string ToDisplayString(int column);
        /// <summary>
        /// Converts to displaystringwithunit.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns></returns>
        string ToDisplayStringWithUnit(int column);
        /// <summary>
        /// Updates the modified.
        /// </summary>
        void UpdateModified();
    }
}
