/*
 * Unit tests for the shared helpers: enum description converters and ordering, text parsing and
 * serial formatting, attribute-driven change tracking, a bounded FIFO set, single-match lookup in
 * a thread-safe list, cubic spline fitting and resampling, timing logs and version lookup. Each
 * test builds its own inputs, but two of them change process-wide state (the thread culture and
 * the NLog configuration) and put it back in a finally block so later tests are not affected.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dorlarel.Shared;
using Dorlarel.Shared.Math;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Dorlarel.Tests
{
	public class SharedTests
	{
		[Fact]
		public void EnumLabelsComeFromTheirDescriptions()
		{
			Assert.Equal("1 MBit/s", TypeDescriptor.GetConverter(typeof(DISBaudrate)).ConvertToString(DISBaudrate.BAUD_1M));
			// The converter returns the member name "Calibration" as its label for this value.
			var withoutDescriptions = new EnumDescriptionTypeConverter(typeof(DeviceMode));
			Assert.Equal("Calibration", withoutDescriptions.ConvertTo(DeviceMode.Calibration, typeof(string)));
			// An undefined value (7) gives an empty label from the converter, while
			// GetEnumDescription below gives "Unknown description" for the same value.
			Assert.Equal("", new EnumDescriptionTypeConverter(typeof(TransmissionType)).ConvertTo((TransmissionType)7, typeof(string)));

			Assert.Equal("Event-mode", Extentions.GetEnumDescription(TransmissionType.Asynchronous));
			Assert.Equal("Normal", Extentions.GetEnumDescription(DeviceMode.Normal));
			Assert.Equal("Unknown description", Extentions.GetEnumDescription((TransmissionType)7));
		}

		[Fact]
		public void GetWithOrderFollowsEnumOrder()
		{
			// The expected sequence is neither numeric nor alphabetical; it is the order
			// GetWithOrder reports for this enum. A non-enum type such as string throws
			// ArgumentException.
			Assert.Equal(new object[]
			{
				DISBaudrate.BAUD_250K, DISBaudrate.BAUD_1M, DISBaudrate.BAUD_100K, DISBaudrate.BAUD_50K, DISBaudrate.BAUD_500K,
				DISBaudrate.BAUD_800K, DISBaudrate.BAUD_125K, DISBaudrate.BAUD_20K, DISBaudrate.BAUD_10K,
			}, typeof(DISBaudrate).GetWithOrder());
			Assert.Throws<ArgumentException>(() => typeof(string).GetWithOrder());
		}

		[Fact]
		public void InputUtilsReadTextAndFormatSerials()
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// Under de-DE the comma is the decimal separator, yet "1.5" must still parse as
				// 1.5; the finally block restores the old culture.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal(1.5m, InputUtils.TextToDecimal("1.5"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			// The exception message quotes the offending text in single quotes.
			Assert.Contains("'x1'", Assert.Throws<Exception>(() => InputUtils.TextToInt("x1")).Message);

			Assert.Equal("Unknown", InputUtils.FormatSerialNo(null));
			// The last three digits are split off: 12345 becomes "12 - 345".
			Assert.Equal("12 - 345", InputUtils.FormatSerialNo(12345));

			// 0 gives an empty string and -1 gives "N/A"; 123 is too short for a separator, and
			// 1234567 splits its last three digits off as "1234 - 567".
			Assert.Equal("", InputUtils.DISSerialToString(0));
			Assert.Equal("N/A", InputUtils.DISSerialToString(-1));
			Assert.Equal("123", InputUtils.DISSerialToString(123));
			Assert.Equal("1234 - 567", InputUtils.DISSerialToString(1234567));

			Assert.Equal(2.5m, InputUtils.GetTfromString<decimal>("2.5"));
			Assert.Equal(DISBaudrate.BAUD_500K, InputUtils.GetTfromString<DISBaudrate>("BAUD_500K"));
		}

		/// <summary>
		/// Four properties carry TrackChanges and one does not; Format "X2" prints the byte as two
		/// hex digits, and Description sets the name reported for Rate.
		/// </summary>
		private class Tracked
		{
			[TrackChanges(Format = "X2")]
			public byte Node { get; set; }

			[TrackChanges, Description("Bitrate")]
			public DISBaudrate Rate { get; set; }

			[TrackChanges]
			public int Same { get; set; }

			[TrackChanges]
			public string Label { get; set; }

			public string Untracked { get; set; }
		}

		[Fact]
		public void DetailedCompareListsTrackedDifferences()
		{
			var before = new Tracked { Node = 0x0A, Rate = DISBaudrate.BAUD_250K, Same = 3, Untracked = "a" };
			var after = new Tracked { Node = 0x1F, Rate = DISBaudrate.BAUD_1M, Same = 3, Untracked = "b", Label = "set" };

			// Sorted by name so the checks do not depend on the order DetailedCompare returns;
			// Same is unchanged and Untracked is not tracked, so neither appears.
			var variances = before.DetailedCompare(after).OrderBy(v => v.Name).ToList();

			Assert.Equal(new[] { "Label", "Node", "Rate" }, variances.Select(v => v.Name));
			// A null string on the old side is reported as "".
			Assert.Equal(new object[] { "", "set" }, new[] { variances[0].OldValue, variances[0].NewValue });
			Assert.Equal(new object[] { "0A", "1F" }, new[] { variances[1].OldValue, variances[1].NewValue });
			Assert.Equal("Bitrate", variances[2].Description);
			// Enum values are reported by their description text.
			Assert.Equal(new object[] { "250 KBit/s", "1 MBit/s" }, new[] { variances[2].OldValue, variances[2].NewValue });
		}

		[Fact]
		public void FifoHashSetEvictsTheOldestAndRefusesDuplicates()
		{
			// Capacity 3: the fourth Enqueue evicts "a" and still returns true.
			var set = new FifoHashSet<string>(3);
			foreach (var item in new[] { "a", "b", "c", "d" })
			{
				Assert.True(set.Enqueue(item));
			}
			Assert.Equal(new[] { "b", "c", "d" }, set);
			Assert.False(set.Enqueue("c"));

			// The second argument allows duplicates, so "c" is stored twice and Count is 2.
			var withDuplicates = new FifoHashSet<string>(3, true);
			withDuplicates.Enqueue("c");
			Assert.True(withDuplicates.Enqueue("c"));
			Assert.Equal(2, withDuplicates.Count);
		}

		[Fact]
		public void FindExactNeedsExactlyOneMatch()
		{
			var list = new ThreadSafeList<string>();
			list.Add("one");
			list.Add("two");
			list.Add("three");

			Assert.Equal("one", list.FindExact(x => x.StartsWith("o")));
			Assert.Null(list.FindExact(x => x == "four"));
			// Null is returned both when nothing matches and when more than one item matches
			// ("two" and "three").
			Assert.Null(list.FindExact(x => x.StartsWith("t")));
		}

		private static readonly double[] knots = { 0, 1, 2, 3, 4, 5 };

		/// <summary>
		/// Same knots except that the last gap is 2 instead of 1.
		/// </summary>
		private static readonly double[] unevenKnots = { 0, 1, 2, 3, 4, 6 };

		private static double Cubic(double x) => x * x * x - 2 * x;

		[Fact]
		public void CubicSplineReproducesACubic()
		{
			var spline = new CubicInterpolation();
			// 0 means success. Values follow x³ − 2x: 1.5 gives 3.375 − 3 = 0.375, 2.5 gives
			// 15.625 − 5 = 10.625, and 6 (past the last knot) gives 216 − 12 = 204.
			Assert.Equal(0, spline.CalcCoefficients(knots, knots.Select(Cubic).ToArray()));

			Assert.Equal(0.375, spline.Interpolate(1.5), 9);
			Assert.Equal(10.625, spline.Interpolate(2.5), 9);
			Assert.Equal(Cubic(0.999), spline.Interpolate(0.999), 9);
			Assert.Equal(-1, spline.Interpolate(1));
			Assert.Equal(204, spline.Interpolate(6), 9);
			Assert.Equal(Cubic(-1), spline.Interpolate(-1), 9);

			Assert.Equal(0, spline.CalcCoefficients(unevenKnots, unevenKnots.Select(Cubic).ToArray()));
			Assert.Equal(Cubic(5), spline.Interpolate(5), 9);

			// Error codes: -1 for 6 x against 5 y, -2 for three knots, -1 for a repeated x.
			Assert.Equal(-1, spline.CalcCoefficients(knots, new double[5]));
			Assert.Equal(-2, spline.CalcCoefficients(new double[] { 0, 1, 2 }, new double[3]));
			Assert.Equal(-1, spline.CalcCoefficients(new double[] { 0, 1, 1, 2 }, new double[4]));
		}

		[Fact]
		public void ResamplingFollowsTheSpline()
		{
			// Targets 0, 0.5, … 5 (11 points) across the knot range.
			var newX = Enumerable.Range(0, 11).Select(i => i / 2.0).ToArray();

			var result = Interpolation.CubicInterpolation(knots, knots.Select(Cubic).ToArray(), newX);

			Assert.Equal(newX.Select(Cubic), result, new ToleranceComparer());

			var unevenX = Enumerable.Range(0, 13).Select(i => i / 2.0).ToArray();
			Assert.Equal(unevenX.Select(Cubic), Interpolation.CubicInterpolation(unevenKnots, unevenKnots.Select(Cubic).ToArray(), unevenX), new ToleranceComparer());

			var y = knots.Select(Cubic).ToArray();
			Assert.Null(Interpolation.CubicInterpolation(knots, new double[5], newX));
			Assert.Null(Interpolation.CubicInterpolation(new double[] { 0, 1, 2 }, new double[3], newX));
			// Some target arrays also give null: just the two end points, or the first ten points
			// that stop short of the last knot.
			Assert.Null(Interpolation.CubicInterpolation(knots, y, new double[] { 0, 5 }));
			Assert.Null(Interpolation.CubicInterpolation(knots, y, newX.Take(10).ToArray()));
			Assert.Null(Interpolation.CubicInterpolation(new double[] { 0, 1, 1, 2, 3, 5 }, y, newX));
		}

		/// <summary>
		/// Absolute tolerance of 1e-9; GetHashCode returns a constant so that Equals alone decides,
		/// since values within tolerance need not share a hash.
		/// </summary>
		private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
		{
			public bool Equals(double x, double y) => System.Math.Abs(x - y) < 1e-9;

			public int GetHashCode(double value) => 0;
		}

		[Fact]
		public void MeasureLogsCallerDescriptionAndTime()
		{
			// Only the message is kept, and the rule captures just the logger named after
			// Measure's full type name.
			var target = new MemoryTarget { Layout = "${message}" };
			var config = new LoggingConfiguration();
			config.AddRule(LogLevel.Debug, LogLevel.Fatal, target, typeof(Measure).FullName);
			LogManager.Configuration = config;
			try
			{
				using (new Measure("reading"))
				{
					Thread.Sleep(30);
				}

				var line = Assert.Single(target.Logs);
				// Expected form is "caller method: description took N ms".
				var match = System.Text.RegularExpressions.Regex.Match(line, @"^MeasureLogsCallerDescriptionAndTime: reading took (\d+) ms$");
				Assert.True(match.Success, line);
				// The wide range tolerates timer and scheduling slack around the 30 ms sleep.
				Assert.InRange(int.Parse(match.Groups[1].Value), 25, 5000);
			}
			finally
			{
				LogManager.Configuration = null;
			}
		}

		[Fact]
		public void VersionInfoReadsTheFileVersion()
		{
			var assembly = typeof(VersionInfo).Assembly;
			// GetVersion must return the assembly's AssemblyFileVersion value.
			Assert.Equal(assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version, VersionInfo.GetVersion(assembly));
		}
	}
}
