// Plain text of RTF notes, read through the RtfDomParser replacement.
namespace TalriZa.Services
{
    using System.Text;
    using RtfDomParser;

    /// <summary>
    /// RTF helpers. In TalriZa.Services because its caller (Services/BatchExporter.cs) has no
    /// using for RtfDomParser.
    /// </summary>
    public static class RTFHelper
    {
        /// <summary>
        /// The visible text of an RTF document: paragraphs and line breaks become "\n", hidden
        /// text is left out, and the result is cut to at most maxLength characters.
        /// </summary>
        public static string RTFToString(string rtf, int maxLength)
        {
            var doc = new RTFDomDocument();
            doc.LoadRTFText(rtf);
            var sb = new StringBuilder();
            bool first = true;
            Append(doc, sb, ref first);
            return sb.Length > maxLength ? sb.ToString(0, System.Math.Max(0, maxLength)) : sb.ToString();
        }

        private static void Append(RTFDomElement element, StringBuilder sb, ref bool firstParagraph)
        {
            if (element is RTFDomParagraph)
            {
                if (!firstParagraph)
                {
                    sb.Append('\n');
                }

                firstParagraph = false;
            }
            else if (element is RTFDomLineBreak)
            {
                sb.Append('\n');
            }
            else if (element is RTFDomText text && !text.Format.Hidden)
            {
                sb.Append(text.Text);
            }

            foreach (var child in element.Elements)
            {
                Append(child, sb, ref firstParagraph);
            }
        }
    }
}
