/*
 * Sorts strings in natural order by cutting each into runs of digits and runs of non-digits and
 * comparing the runs pair by pair. InChunk decides whether a character extends the current run.
 * Digit runs are compared as BigInteger values and other runs case-insensitively, and the first
 * unequal pair gives the result.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Text;

namespace TalriZa.Helpers
{
	public class AlphanumComparator : IComparer<string>
	{
		private enum ChunkType { Alphanumeric, Numeric };

		/// <summary>
		/// otherCh is the run's first character: a digit starts a numeric run that only digits
		/// extend, and a non-digit starts a run that only non-digits extend.
		/// </summary>
		private bool InChunk(char ch, char otherCh)
		{
			var ctype = ChunkType.Alphanumeric;
			if (char.IsDigit(otherCh))
			{
				ctype = ChunkType.Numeric;
			}

			if ((ctype == ChunkType.Alphanumeric && char.IsDigit(ch))
				|| (ctype == ChunkType.Numeric && !char.IsDigit(ch)))
			{
				return false;
			}

			return true;
		}

		public int Compare([AllowNull] string s1, [AllowNull] string s2)
		{
			// A null on either side compares equal to anything.
			if (s1 == null || s2 == null)
			{
				return 0;
			}

			var thisMarker = 0;
			var thatMarker = 0;
			var thatNumericChunk = BigInteger.Zero;
			while ((thisMarker < s1.Length) || (thatMarker < s2.Length))
			{
				// If all earlier runs matched, the string that runs out first is smaller, so "a1"
				// comes before "a1b".
				if (thisMarker >= s1.Length)
				{
					return -1;
				}
				else if (thatMarker >= s2.Length)
				{
					return 1;
				}

				var thisCh = s1[thisMarker];
				var thatCh = s2[thatMarker];

				var thisChunk = new StringBuilder();
				var thatChunk = new StringBuilder();

				while ((thisMarker < s1.Length) && (thisChunk.Length == 0 || InChunk(thisCh, thisChunk[0])))
				{
					thisChunk.Append(thisCh);
					thisMarker++;

					if (thisMarker < s1.Length)
					{
						thisCh = s1[thisMarker];
					}
				}

				while ((thatMarker < s2.Length) && (thatChunk.Length == 0 || InChunk(thatCh, thatChunk[0])))
				{
					thatChunk.Append(thatCh);
					thatMarker++;

					if (thatMarker < s2.Length)
					{
						thatCh = s2[thatMarker];
					}
				}

				var result = 0;
				// If both chunks contain numeric characters, sort them numerically
				if (char.IsDigit(thisChunk[0]) && char.IsDigit(thatChunk[0]))
				{
					var thisNumericChunk = BigInteger.Parse(thisChunk.ToString());
					thatNumericChunk = BigInteger.Parse(thatChunk.ToString());

					if (thisNumericChunk < thatNumericChunk)
					{
						result = -1;
					}

					if (thisNumericChunk > thatNumericChunk)
					{
						result = 1;
					}
				}
				else
				{
					result = string.Compare(thisChunk.ToString(), thatChunk.ToString(), ignoreCase: true);
				}

				if (result != 0)
				{
					return result;
				}
			}
			return 0;
		}
	}
}
