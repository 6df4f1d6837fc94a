namespace TalriZa.Model
{
    /// <summary>
    /// IChildItem
    /// </summary>
    /// <typeparam name="P">The parent type.</typeparam>
    public interface IChildItem<P> where P : class
    {
        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        P Parent { get; set; }
    }
}
