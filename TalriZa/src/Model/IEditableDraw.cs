using System.Drawing;
namespace TalriZa.Model
{
    /// <summary>
    /// IEditableDraw
    /// </summary>
    public interface IEditableDraw
    {
        /// <summary>
        /// Draws the image.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="image">The image.</param>
        /// <param name="horizontal">The horizontal alignment.</param>
        /// <param name="vertical">The vertical alignment.</param>
        void DrawImage(float x, float y, float width, float height, byte[] image, ImageAlign horizontal, ImageAlign vertical);
        /// <summary>
        /// Draws the line.
        /// </summary>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        /// <param name="x2">The x2.</param>
        /// <param name="y2">The y2.</param>
        void DrawLine(float x1, float y1, float x2, float y2);
        /// <summary>
        /// Draws the string.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="text">The text.</param>
        /// <param name="size">The size.</param>
        void DrawString(float x, float y, string text, float size);
        /// <summary>
        /// Measures the string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        SizeF MeasureString(string text, float size);
    }
}
