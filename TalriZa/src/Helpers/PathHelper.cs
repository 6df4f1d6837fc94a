using System;
using System.IO;
using System.Linq;

namespace TalriZa.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// The path relative to root, e.g. "/data/Data/P1/a.el3" under "/data" is "Data/P1/a.el3";
        /// root itself gives "", and a path outside root climbs out with "..". An empty root or path
        /// is the top of the index.
        /// </summary>
        public static string RelativePathTo(this string root, string path)
        {
            var relative = Path.GetRelativePath(root.Length == 0 ? "." : root, path.Length == 0 ? "." : path);
            return relative == "." ? "" : relative;
        }

        /// <summary>
        /// The name with every character that a file name may not hold removed.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(name.Where(c => !invalid.Contains(c)).ToArray());
        }

        /// <summary>
        /// Inserts text between a file's name and its extension: "a/b.pdf" with " (2)" is "a/b (2).pdf".
        /// </summary>
        public static string AppendBeforeExtension(string path, string text)
        {
            return Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path) + text + Path.GetExtension(path));
        }
    }

    public static class ResourceHelper
    {
        /// <summary>
        /// The text of a file embedded in TalriZa.Portable under the name TalriZa.Portable.(name).
        /// </summary>
        public static string GetEmbeddedResourceString(string name)
        {
            using (var stream = typeof(ResourceHelper).Assembly.GetManifestResourceStream("TalriZa.Portable." + name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public static class CRCHelper
    {
        private static readonly uint[] _table = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++)
            {
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c;
        }).ToArray();

        /// <summary>
        /// The CRC-32 (IEEE 802.3) of the data.
        /// </summary>
        public static uint CalcCRC32(byte[] data)
        {
            var crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
