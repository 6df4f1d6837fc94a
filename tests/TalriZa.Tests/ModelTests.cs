/*
 * Checks model types on their own. ChildItemCollection must keep each member's Parent pointing at
 * the collection's owner only while the member is in the collection. XmlColor's XML form and
 * contrasting colour must give fixed results. The two private helpers round-trip a colour through
 * XmlSerializer so that both the written text and the value read back can be checked.
 */
using System.IO;
using System.Xml.Serialization;
using OxyPlot;
using TalriZa.Model;
using Xunit;

namespace TalriZa.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// A minimal child whose Parent the collection sets and clears.
        /// </summary>
        private class Child : IChildItem<string>
        {
            public string Parent { get; set; }
        }

        [Fact]
        public void ChildItemCollectionKeepsParentsInStepWithMembership()
        {
            var children = new ChildItemCollection<string, Child>("owner");
            var first = new Child();
            var second = new Child();

            children.Add(first);
            Assert.Equal("owner", first.Parent);

            // Replacing by index detaches the old member and attaches the new one in one step.
            children[0] = second;
            Assert.Null(first.Parent);
            Assert.Equal("owner", second.Parent);

            // Removing the last member clears its Parent and leaves the collection empty.
            children.RemoveAt(0);
            Assert.Null(second.Parent);
            Assert.Empty(children);
        }

        private static string Write(XmlColor color)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(XmlColor)).Serialize(writer, color);
            return writer.ToString();
        }

        private static XmlColor Read(string xml)
        {
            return (XmlColor)new XmlSerializer(typeof(XmlColor)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void XmlColorStoresOpaqueColoursAsSignedIntsAndInvisibleOnesAsEmpty()
        {
            var white = Write(XmlColor.FromRgb(255, 255, 255));
            // Opaque white is ARGB 0xFFFFFFFF, which as a signed 32-bit int is -1.
            Assert.Contains(">-1<", white);
            Assert.Equal(0xFFFFFFFFu, Read(white).ToArgbInt());

            var invisible = Write(XmlColor.FromArgb(0, 10, 20, 30));
            // With alpha zero the colour is written as EMPTY, and it reads back as 0 whatever its
            // RGB was.
            Assert.Contains(">EMPTY<", invisible);
            Assert.Equal(0u, Read(invisible).ToArgbInt());
        }

        [Theory]
        // Mid greys get 0x808080 added (100 becomes 228); other colours are inverted (20 becomes
        // 235). The luma weights round the grey down by at most one.
        [InlineData(100, 228)]
        [InlineData(20, 235)]
        public void ContrastingColourIsAnOpaqueGreyAwayFromTheColour(byte channel, byte expected)
        {
            var contrast = XmlColor.FromRgb(channel, channel, channel).ConstrastingColor.OxyColor;

            Assert.Equal(255, contrast.A);
            Assert.Equal(contrast.R, contrast.G);
            Assert.Equal(contrast.R, contrast.B);
            // Allows one below the expected value, for the rounding described above.
            Assert.InRange(contrast.R, expected - 1, expected);
        }
    }
}
