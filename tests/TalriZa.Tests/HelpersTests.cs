/*
 * Checks four helpers by their results alone. The alphanumeric comparer orders digit runs as
 * numbers and ignores letter case. The near-equal time check has a two-second bound, and
 * LocationHelper gives fixed distances and degree text. TypeHelper turns a type into its stored
 * name and reads that name back.
 */
using System;
using System.Linq;
using TalriZa.Helpers;
using TalriZa.Model;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// Rules of the helpers that the file and batch lists, the indexer, the map and the saved
    /// type names rest on.
    /// </summary>
    public class HelpersTests
    {
        [Fact]
        public void AlphanumComparatorSortsDigitRunsAsNumbersAndLettersWithoutCase()
        {
            // The inputs mix case, leading zeros and trailing letters. batch002a and batch2b share
            // the digit run 2, so they are ordered by what follows it: a before b.
            var names = new[] { "batch10", "Batch2", "batch1", "batch", "batch002a", "batch2b" };

            var sorted = names.OrderBy(n => n, new AlphanumComparator()).ToArray();

            // Batch2 comes before batch002a because the two names are equal up to the end of the
            // equal digit run, and Batch2 ends there. batch10 comes last because 10 is compared as
            // a number.
            Assert.Equal(new[] { "batch", "batch1", "Batch2", "batch002a", "batch2b", "batch10" }, sorted);
            // Both differences drop out here: 007 and 7 are the same number, and Run matches run.
            Assert.Equal(0, new AlphanumComparator().Compare("Run007", "run7"));
        }

        [Fact]
        public void IsAlmostEqualAcceptsLessThanTwoSecondsEitherWay()
        {
            var t = new DateTime(2024, 5, 1, 12, 0, 0);

            // The check is symmetric and its bound is exclusive: times 1.9 s apart pass in either
            // order, and exactly 2 s apart fail.
            Assert.True(t.IsAlmostEqual(t.AddSeconds(1.9)));
            Assert.True(t.AddSeconds(1.9).IsAlmostEqual(t));
            Assert.False(t.IsAlmostEqual(t.AddSeconds(2)));
        }

        [Fact]
        public void CalculateDistanceGivesOneDegreeOfArcInEachUnit()
        {
            // This is one degree of latitude along a meridian, in each of the unit letters M, K
            // and N. It comes to about 69.09, 111.19 and 60, checked to two, two and one decimal
            // places.
            Assert.Equal(69.09, LocationHelper.CalculateDistance(0, 0, 1, 0, 'M'), 2);
            Assert.Equal(111.19, LocationHelper.CalculateDistance(0, 0, 1, 0, 'K'), 2);
            Assert.Equal(60.0, LocationHelper.CalculateDistance(0, 0, 1, 0, 'N'), 1);
            // A point compared with itself must give exactly zero, not a tiny rounding remainder.
            Assert.Equal(0.0, LocationHelper.CalculateDistance(51.5, -0.12, 51.5, -0.12, 'K'));
        }

        [Fact]
        public void FormatToDegreeMinuteSecondsKeepsTheSignOfSmallNegativeValues()
        {
            // The zero seconds are formatted in the current culture, so the expected text uses the
            // same decimal separator as the test run.
            var seconds = 0.0.ToString("0.0000");

            Assert.Equal("-33° 30' " + seconds + "\"", LocationHelper.FormatToDegreeMinuteSeconds(-33.5));
            // For -0.5 the degree part is zero, which has no sign of its own, so the minus must
            // still lead the text.
            Assert.StartsWith("-0° 30' ", LocationHelper.FormatToDegreeMinuteSeconds(-0.5));
        }

        [Fact]
        public void TypeHelperWritesTheStoredNamesAndReadsThemBack()
        {
            // The stored names are fixed strings spelled out here.
            Assert.Equal("TalriZa.Collecting.Items.VerticalAnchors", TypeHelper.GetFullName(typeof(VerticalAnchors)));
            Assert.Equal("TalriZa.Data.BatchData.Message", TypeHelper.GetFullName(typeof(Message)));

            // GetType must map a name back to the same type, whether the name comes from
            // GetFullName's own output or from the literal text.
            Assert.Equal(typeof(VerticalAnchors), TypeHelper.GetType(TypeHelper.GetFullName(typeof(VerticalAnchors))));
            Assert.Equal(typeof(Message), TypeHelper.GetType("TalriZa.Data.BatchData.Message"));
        }
    }
}
