/*
 * Tests for BiMap, a one-to-one map between keys and values. Adding a pair removes any earlier
 * pair that shares its key or its value. Removing a key clears both directions. Forward and
 * Reverse give lookups, and the map enumerates its pairs.
 */
using System.Collections.Generic;
using System.Linq;
using BidirectionalMap;
using Xunit;

namespace BidirectionalMap.Tests
{
	public class BiMapTests
	{
		[Fact]
		public void AddKeepsOneToOneWhenEitherSideIsRepaired()
		{
			var map = new BiMap<string, int>();
			map.Add("a", 1);
			// Giving "a" a new value removes the old pair, so 1 can no longer be looked up in
			// reverse.
			map.Add("a", 2);
			Assert.False(map.Reverse.ContainsKey(1));
			// Value 2 belonged to "a", so adding ("b", 2) removes "a"; adding the same pair again
			// changes nothing and leaves one pair.
			map.Add("b", 2);
			map.Add("b", 2);
			Assert.False(map.Forward.ContainsKey("a"));
			Assert.Equal("b", map.Reverse[2]);
			Assert.Equal(1, map.Count());
		}

		[Fact]
		public void RemoveClearsBothSidesAndReportsMissingKeys()
		{
			var map = new BiMap<string, int> { { "a", 1 }, { "b", 2 } };
			Assert.True(map.Remove("a"));
			Assert.False(map.Forward.ContainsKey("a"));
			Assert.False(map.Reverse.ContainsKey(1));
			// Removing a missing key returns false instead of throwing.
			Assert.False(map.Remove("a"));
			Assert.Equal(1, map.Count());
		}

		[Fact]
		public void LooksUpBothWays()
		{
			var map = new BiMap<string, int> { { "a", 1 }, { "b", 2 } };
			Assert.Equal(2, map.Forward["b"]);
			Assert.Equal("a", map.Reverse[1]);
			Assert.Equal(new[] { "a", "b" }, map.Forward.Keys.OrderBy(k => k));
			Assert.Equal(new[] { 1, 2 }, map.Reverse.Keys.OrderBy(k => k));
			Assert.Throws<KeyNotFoundException>(() => map.Forward["c"]);
		}

		[Fact]
		public void CopiesAreIndependentOfTheMap()
		{
			var map = new BiMap<string, int> { { "a", 1 } };
			// Forward converts implicitly to a Dictionary. The test shows that changes to that
			// dictionary do not reach the map, and later adds to the map do not reach the
			// dictionary.
			Dictionary<string, int> implicitCopy = map.Forward;
			var copy = map.Reverse.ToDictionary();
			implicitCopy["z"] = 9;
			copy.Remove(1);
			map.Add("b", 2);
			Assert.False(map.Forward.ContainsKey("z"));
			Assert.Equal("a", map.Reverse[1]);
			Assert.False(implicitCopy.ContainsKey("b"));
		}

		[Fact]
		public void EnumeratesThePairs()
		{
			var map = new BiMap<string, int> { { "a", 1 }, { "b", 2 } };
			Assert.Equal(new[] { "a=1", "b=2" }, map.Select(p => p.Key + "=" + p.Value).OrderBy(s => s));
			// Cast<object> goes through the non-generic enumerator, which yields the same two
			// pairs.
			Assert.Equal(2, map.Cast<object>().Count());
		}
	}
}
