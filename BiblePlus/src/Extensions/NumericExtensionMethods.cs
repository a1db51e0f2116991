/*
 * Tolerance-based comparisons for doubles, all built on IsSignificantlyCloseTo and its strict
 * less-than test.
 */
namespace BiblePlus.Extensions
{
	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;

	[SuppressMessage("ReSharper", "InconsistentNaming", Justification = "DB identifies")]
	[SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Public API")]
	[DebuggerStepThrough]
	public static class NumericExtensionMethods
	{
		private const double SMALL_VALUE = 0.0000000001;

		public static bool IsSignificantlyCloseTo(this double @double, double value, double acceptableDistance = SMALL_VALUE)
		{
			return Math.Abs(@double - value) < acceptableDistance;
		}

		public static bool IsSignificantlyDifferent(this double @double, double value, double minimumDistance = SMALL_VALUE)
		{
			return !@double.IsSignificantlyCloseTo(value, minimumDistance);
		}

		/// <summary>
		/// With double.Epsilon, the smallest positive double, as the tolerance, the test passes
		/// only for positive or negative zero.
		/// </summary>
		public static bool IsZero(this double @double)
		{
			return @double.IsSignificantlyCloseTo(0, double.Epsilon);
		}
	}
}
