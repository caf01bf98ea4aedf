using System;

namespace Draderel.Utils
{
	public static class MathUtils
	{
		public static bool IsApproximatelyEqual(this decimal a, decimal b, decimal epsilon = 0.0001M)
		{
			return Math.Abs(a - b) < epsilon;
		}

		public static bool IsApproximatelyEqual(this double a, double b, double epsilon = 0.0001)
		{
			return Math.Abs(a - b) < epsilon;
		}

		/// <summary>The smaller of the two values that are greater than zero; 0 when neither is.</summary>
		public static int MinGreaterZero(this int a, int b)
		{
			return (int)MinGreaterZero((decimal)a, b);
		}

		public static decimal MinGreaterZero(this decimal a, decimal b)
		{
			if (a > 0 && b > 0) return Math.Min(a, b);
			return a > 0 ? a : b > 0 ? b : 0;
		}

		/// <summary>The value, or 0 when it is negative.</summary>
		public static int GreaterZero(this int value)
		{
			return Math.Max(value, 0);
		}

		/// <summary>How many percent <paramref name="reduced"/> lies below <paramref name="original"/>; 0 for an original of 0.</summary>
		public static decimal GetPercentageDifference(decimal original, decimal reduced)
		{
			return original == 0 ? 0 : (original - reduced) / original * 100;
		}
	}
}
