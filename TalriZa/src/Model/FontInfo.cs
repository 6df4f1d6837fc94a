/*
 * Holds a font name, a size defaulting to 6 and a style defaulting to regular.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Xml.Serialization;
using OxyPlot;

namespace TalriZa.Model
{
	public class FontInfo
	{
		public string FontName { get; set; } 
		public float FontSize { get; set; } = 6;
		public FontStyle FontStyle { get; set; } = FontStyle.Regular;
	}
}
