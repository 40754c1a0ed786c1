/*
 * Checks the Common.Utils helpers that the data code relies on: type classification, Unix time,
 * enum parsing, price rounding, wrapping indexes and string search.
 */
using System;
using System.Collections.Generic;
using Common;
using Xunit;

namespace Game.Tests.Utilities
{
	/// <summary>Common.Utils type, time, number and string rules that the data code rests on.</summary>
	public class UtilsTests
	{
		private enum Rank { sailor, captain }

		[Fact]
		public void the_type_rules_of_the_merge_tell_scalars_lists_dictionaries_and_nullables()
		{
			Assert.True(Utils.isValueType(typeof(string)) && Utils.isValueType(typeof(Rank)) && Utils.isValueType(typeof(int?)));
			Assert.False(Utils.isValueType(typeof(List<int>)));
			Assert.True(Utils.isListType(typeof(List<string>)));
			// Only the concrete List<T> counts as a list; IList and arrays do not.
			Assert.False(Utils.isListType(typeof(IList<string>)) || Utils.isListType(typeof(string[])));
			Assert.True(Utils.isDictionaryType(typeof(Dictionary<string, object>)));
			Assert.False(Utils.isDictionaryType(typeof(SortedDictionary<string, object>)));
			Assert.True(Utils.isNullable(typeof(long?)) && !Utils.isNullable(typeof(string)));
		}

		[Fact]
		public void unix_time_round_trips_and_enum_names_parse_only_when_defined()
		{
			DateTime newYear = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			Assert.Equal(1577836800L, Utils.dateTimeToUnixTimeStamp(newYear));
			Assert.Equal(newYear, 1577836800L.unixTimeStampToDateTime());
			Assert.True("captain".tryParseEnum(out Rank rank) && rank == Rank.captain);
			Assert.False("admiral".tryParseEnum(out rank));
			// Null gives the enum's default value, its first member sailor.
			Assert.Equal(Rank.sailor, Utils.tryParseEnum<Rank>(null));
		}

		[Fact]
		public void prices_round_up_to_ninety_nine_indexes_loop_and_separators_count_from_the_end()
		{
			Assert.Equal(4.99f, Utils.simplifyCurrency(4.5f));
			Assert.Equal(5f, Utils.simplifyCurrency(5f));
			// With false, 0 in a length of 3 wraps to 2; with true, 2 wraps to 0.
			Assert.Equal(2, Utils.loopedIndex(0, 3, false));
			Assert.Equal(0, Utils.loopedIndex(2, 3, true));
			// In a/b/c/d the slashes are at 1, 3 and 5, so the second from the end is 3; a/b has
			// only one, giving -1.
			Assert.Equal(3, Utils.lastIndexOf("a/b/c/d", '/', 2));
			Assert.Equal(-1, Utils.lastIndexOf("a/b", '/', 2));
			Assert.False(new[] { 1, 2 }.sequenceEqual(new[] { 1, 2, 3 }));
			Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Utils.MD5(""));
		}
	}
}
