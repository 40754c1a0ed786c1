/*
 * Diffs written with single quotes are turned into JSON by diff, parsed by IJsonToDictionary and
 * merged into the nested test types through MergeObject, Settings and the collection extensions.
 * As the tests expect, '+' adds to a number or appends to a list, '-' subtracts or removes, '='
 * sets a value even to null, and a plain key replaces scalars and lists but merges objects and
 * dictionary entries in place. Further tests cover typed conversion of diffs, list differences,
 * lookups by dotted path and a required-fields check.
 */
using System;
using System.Collections.Generic;
using Common;
using Core;
using Data.Settings;
using Platform;
using Xunit;

namespace Game.Tests.Utilities
{
	/// <summary>Server diffs merged into objects, lists and dictionaries by the '+', '-', '=' key prefixes; paths into diffs.</summary>
	public class MergeTests
	{
		private readonly IJsonToDictionary _json;

		public MergeTests()
		{
			_json = GameStart.run().getClass<IJsonToDictionary>();
		}

		[Fact]
		public void settings_read_from_resources_and_merged_with_a_diff_keep_what_the_diff_does_not_name()
		{
			// Settings are read from resources and then merged with the diff.
			Settings settings = new Settings(new LogFactory(), new ResourceLoader(), _json);
			int retries = settings.localSettings.resourcesRetryCount;

			// Only the three named keys change: retries grow by 2, remoteStateHost is set to null
			// and clientVersion replaced, while lobbyServer and serverConfigurationName keep their
			// resource values.
			settings.mergeSettings(diff("{'+resourcesRetryCount': 2, '=remoteStateHost': null, 'clientVersion': '2.0'}"));

			Assert.Equal("http://127.0.0.1:8650", settings.serverConfiguration.lobbyServer);
			Assert.Equal(retries + 2, settings.localSettings.resourcesRetryCount);
			Assert.Null(settings.localSettings.remoteStateHost);
			Assert.Equal("2.0", settings.localSettings.clientVersion);
			Assert.Equal("local", settings.localSettings.serverConfigurationName);
		}

		[Fact]
		public void scalar_fields_add_subtract_set_and_convert_from_the_server_forms()
		{
			Player player = new Player { gold = 100, exp = 10L, rate = 1.5, kind = Kind.pirate, level = 3 };

			// Trace: gold 100+5=105, exp 10-4=6, rate 1.5+0.25=1.75, kind from its name, level
			// from "7.9" truncated to 7, '=bonus' null clears the nullable, and the unknown key is
			// ignored.
			MergeObject.mergeObject(player, diff("{'+gold': 5, '-exp': 4, '+rate': 0.25, 'kind': 'captain', 'level': '7.9', '=bonus': null, 'unknown': 1}"));
			Assert.Equal(new object[] { 105, 6L, 1.75, Kind.captain, 7, null }, new object[] { player.gold, player.exp, player.rate, player.kind, player.level, player.bonus });

			// An enum also accepts its number, so 0 is pirate; a plain key sets the nullable back
			// to 2.
			MergeObject.mergeObject(player, diff("{'kind': 0, 'bonus': 2}"));
			Assert.Equal(Kind.pirate, player.kind);
			Assert.Equal(2, player.bonus);
		}

		[Fact]
		public void a_list_is_replaced_by_a_plain_key_extended_by_plus_and_thinned_by_minus()
		{
			Player player = new Player { flags = new List<int> { 1, 2, 3 } };

			// '+flags' appends 4 and 5; '+heroes' on a null list creates it with a Hero built from
			// the object.
			MergeObject.mergeObject(player, diff("{'+flags': [4, 5], '+heroes': [{'id': 'h1', 'level': 2}]}"));
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, player.flags);
			Assert.Equal("h1", player.heroes[0].id);

			// '-flags' removes the values 2 and 4 from 1 to 5, leaving 1, 3, 5.
			MergeObject.mergeObject(player, diff("{'-flags': [2, 4]}"));
			Assert.Equal(new[] { 1, 3, 5 }, player.flags);

			// A plain key with a single value replaces the whole list with that one element.
			MergeObject.mergeObject(player, diff("{'flags': 9}"));
			Assert.Equal(new[] { 9 }, player.flags);
		}

		[Fact]
		public void dictionary_entries_merge_in_place_are_added_removed_and_nulled_by_their_prefixes()
		{
			Player player = new Player { resources = new Dictionary<string, int> { { "gold", 100 }, { "wood", 5 } } };
			player.heroesById["h1"] = new Hero { id = "h1", level = 1 };
			player.heroesById["h2"] = new Hero { id = "h2" };
			player.heroesById["h3"] = new Hero { id = "h3" };
			List<string> keys = null;

			// Trace: gold 100+10=110, '-wood' removes the key, iron is added; h1 is merged in
			// place and keeps its id, '-h2' removes the entry, '=h3' sets it to null, h4 is
			// created.
			MergeObject.mergeObject(player, diff("{'resources': {'+gold': 10, '-wood': null, 'iron': 3}, 'heroesById': {'h1': {'level': 4}, '-h2': null, '=h3': null, 'h4': {'level': 1}}}"));
			// '=gold' sets 1 over the 110; onComplete gets the diff's keys without their prefixes.
			MergeObject.mergeDictionary(player.resources, diff("{'=gold': 1, 'stone': 2}"), onComplete: k => keys = k);

			Assert.Equal(new Dictionary<string, int> { { "gold", 1 }, { "iron", 3 }, { "stone", 2 } }, player.resources);
			Assert.Equal(new[] { "gold", "stone" }, keys);
			Assert.Equal("h1", player.heroesById["h1"].id);
			Assert.Equal(4, player.heroesById["h1"].level);
			Assert.False(player.heroesById.ContainsKey("h2"));
			Assert.Null(player.heroesById["h3"]);
			Assert.Equal(1, player.heroesById["h4"].level);
		}

		[Fact]
		public void nested_objects_merge_in_place_and_a_removed_object_or_a_custom_parsed_one_is_replaced()
		{
			Player player = new Player { ship = new Ship { name = "Pearl", guns = 10 } };

			// The ship is merged in place, so its name stays; the plain string for flag goes
			// through FlagParser, named by Flag's CustomParser attribute.
			MergeObject.mergeObject(player, diff("{'ship': {'+guns': 2}, 'flag': 'skull'}"));
			Assert.Equal("Pearl", player.ship.name);
			Assert.Equal(12, player.ship.guns);
			Assert.Equal("skull", player.flag.text);

			// With the Remove command the named object is set to null whatever its contents.
			MergeObject.mergeObject(player, diff("{'ship': {'guns': 1}}"), MergeObject.MergeCommand.Remove);
			Assert.Null(player.ship);
		}

		[Fact]
		public void an_update_time_holder_is_stamped_only_when_its_trigger_field_comes()
		{
			Player player = new Player();

			// gold is not the trigger field, so the stamp stays at its default.
			MergeObject.mergeObject(player, diff("{'gold': 1}"));
			Assert.Equal(default(DateTime), player.updatedOnClient);

			MergeObject.mergeObject(player, diff("{'+exp': 1}"));
			Assert.True(DateTime.UtcNow - player.updatedOnClient < TimeSpan.FromMinutes(1));
		}

		[Fact]
		public void diffs_convert_to_typed_lists_and_dictionaries_skipping_what_is_not_an_object()
		{
			// The count entry is not an object and is skipped, as is the 5 in the list below.
			Dictionary<string, Hero> heroes = diff("{'h1': {'level': 2}, 'count': 1}").asDictionary<Hero>();
			List<Hero> list = ((List<object>)diff("{'l': [{'id': 'a'}, 5, {'id': 'b'}]}")["l"]).asList<Hero>();

			Assert.Equal(new[] { "h1" }, heroes.Keys);
			Assert.Equal(2, heroes["h1"].level);
			Assert.Equal(new[] { "a", "b" }, list.ConvertAll(h => h.id));
			// The receiver is the new list and the argument the old: c only in the new is "+c", a
			// only in the old is "-a".
			Assert.Equal(new[] { "+c", "-a" }, new List<string> { "b", "c" }.diff(new List<string> { "a", "b" }));
		}

		[Fact]
		public void a_path_finds_the_first_value_through_prefixed_keys_and_required_fields_name_what_is_missing()
		{
			Dictionary<string, object> data = diff("{'+player': {'=ship': {'guns': 5}, 'name': 'Jack'}}");
			Player player = new Player { ship = new Ship { name = "Pearl" } };

			// Path parts match keys whatever their '+' or '=' prefix; with false as second
			// argument they do not, and the lookup gives null.
			Assert.Equal(5, data.firstByPath("player.ship.guns"));
			Assert.Null(data.firstByPath("player.ship.guns", false));
			// name holds a string, so the path cannot go deeper and gives null.
			Assert.Null(data.firstByPath("player.name.guns"));

			// ship.name is set, but flag and ship.cargo are null, so both are reported in the
			// order asked.
			Assert.False(ObjectUtils.hasRequiredFields(player, new[] { "ship.name", "flag", "ship.cargo" }, out IList<string> missing));
			Assert.Equal(new[] { "flag", "ship.cargo" }, missing);
		}

		/// <summary>
		/// Swaps single quotes for double so diffs can be written inside C# strings.
		/// </summary>
		private Dictionary<string, object> diff(string json)
		{
			return _json.parse(json.Replace('\'', '"'));
		}

		public enum Kind { pirate, captain }

		/// <summary>
		/// exp is its trigger field; bonus starts at 1 so clearing it to null is visible.
		/// </summary>
		public class Player : IUpdateTimeHolder
		{
			public int gold;
			public long exp;
			public double rate;
			public Kind kind;
			public int level;
			public int? bonus = 1;
			public List<int> flags;
			public List<Hero> heroes;
			public Dictionary<string, int> resources;
			public Dictionary<string, Hero> heroesById = new Dictionary<string, Hero>();
			public Ship ship;
			public Flag flag;

			public string triggerFieldName { get { return "exp"; } }
			public DateTime updatedOnClient { get; set; }
		}

		public class Hero
		{
			public string id;
			public int level;
		}

		public class Ship
		{
			public string name;
			public int guns;
			public string cargo;
		}

		/// <summary>
		/// Merged values of this type are built by FlagParser from the raw diff value.
		/// </summary>
		[CustomParser(typeof(FlagParser))]
		public class Flag
		{
			public string text;
		}

		public class FlagParser : ICustomParser
		{
			public object parse(object data)
			{
				return new Flag { text = (string)data };
			}
		}
	}
}
