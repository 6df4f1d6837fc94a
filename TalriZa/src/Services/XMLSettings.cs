/*
 * Keeps a small XML settings document in sync with a stream the caller owns. The constructor loads
 * the stream, or starts from an empty settings root when the stream is empty. Reads take a path
 * below the settings root and fall back to a default. Each write creates any missing elements and
 * then saves the whole document back over the stream, so the stream must support seeking, reading
 * and writing.
 */
using System;
using System.Xml;
using System.Globalization;
using System.IO;

namespace TalriZa.Services
{
    public class XMLSettings
    {
        private readonly Stream _stream;
        /// <summary>
        /// With no resolver, loading does not fetch external resources that the XML refers to.
        /// </summary>
        private readonly XmlDocument _xmlDocument = new XmlDocument { XmlResolver = null };

        public XMLSettings(Stream stream)
        {
            _stream = stream;
            _stream.Position = 0;
            if (_stream.Length > 0)
            {
                _xmlDocument.Load(_stream);
            }
            else
            {
                _xmlDocument.LoadXml("<settings></settings>");
            }
        }

        public int ReadSetting(string xPath, int defaultValue)
        {
            // The default is passed through as invariant text. Stored text that is not an integer
            // makes Convert.ToInt32 throw.
            return Convert.ToInt32(ReadSetting(xPath, Convert.ToString(defaultValue, CultureInfo.InvariantCulture)));
        }

        public string ReadSetting(string xPath, string defaultValue)
        {
            // The first node matching the path is used; an element that exists but is empty
            // returns "" rather than the default.
            XmlNode node = _xmlDocument.SelectSingleNode("settings/" + xPath);
            if (node != null)
            {
                return node.InnerText;
            }
            return defaultValue;
        }

        public void WriteSetting(string xPath, int value)
        {
            WriteSetting(xPath, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void WriteSetting(string xPath, string value)
        {
            XmlNode node = _xmlDocument.SelectSingleNode("settings/" + xPath);
            if (node == null)
            {
                node = CreateMissingNode("settings/" + xPath);
            }
            node.InnerText = value;
            // Every write rewrites the whole document from the start of the stream. Anything left
            // past the end of the new document is trimmed off.
            _stream.Position = 0;
            _xmlDocument.Save(_stream);
            _stream.SetLength(_stream.Position);
        }

        /// <summary>
        /// Walks the path one segment at a time, adding an empty element under the current parent
        /// wherever that prefix has no node yet. For "settings/A/B", settings already exists, so A
        /// is added under settings and B under A, and the B node is returned. Appending to InnerXml
        /// re-parses the parent's whole content on each addition.
        /// </summary>
        private XmlNode CreateMissingNode(string xPath)
        {
            string[] nodes = xPath.Split('/');
            string currentPath = "";
            XmlNode parentNode = _xmlDocument.SelectSingleNode("settings");

            foreach (string n in nodes)
            {
                currentPath += n;
                if (_xmlDocument.SelectSingleNode(currentPath) == null && parentNode != null)
                {
                    parentNode.InnerXml += "<" + n + "></" + n + ">";
                }
                parentNode = _xmlDocument.SelectSingleNode(currentPath);
                currentPath += "/";
            }
            return parentNode;
        }
    }
}
