/*
 * Compares two doubles after rounding both to a number of decimal places.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Helpers
{
	class DoubleHelper
	{
		public static int Compare(double a, double b, int decimalPoints)
		{
            // Example: with 2 places, 1.234 and 1.236 scale to 123 and 124, so the result is -1.
            double d = Math.Pow(10.0, -decimalPoints);
            double i = Math.Round(a / d, MidpointRounding.AwayFromZero);
            double j = Math.Round(b / d, MidpointRounding.AwayFromZero);
            return ((IComparer<double>)Comparer<double>.Default).Compare(i, j);
		}
	}
}
