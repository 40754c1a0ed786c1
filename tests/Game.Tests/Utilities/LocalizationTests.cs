/*
 * Each test starts the game, writes an English and a Russian locale file into writable storage and
 * calls update, so ILocalization loads them; Dispose deletes the files again. The tests read texts
 * by slash path, replace bracketed keys in server messages, switch locales with and without the
 * change event, and format places with locale endings.
 */
using System;
using System.Collections.Generic;
using Common;
using Data;
using Platform;
using Xunit;

namespace Game.Tests.Utilities
{
	/// <summary>Texts by key from the downloaded locale file, "[key]" substitution in server messages, locale switch and place endings.</summary>
	public class LocalizationTests : IDisposable
	{
		private readonly global::Core.IIoC _ioc;
		private readonly IWritableStorage _storage;

		public LocalizationTests()
		{
			_ioc = GameStart.run();
			_storage = _ioc.getClass<IWritableStorage>();
			// Nested objects become slash paths: dialog/ok, dialog/reward/title and gold; the
			// Russian file has only dialog/ok.
			_storage.writeText("localization/en_US.json", "{\"dialog\":{\"ok\":\"OK\",\"reward\":{\"title\":\"Loot\"}},\"gold\":\"Gold\"}");
			_storage.writeText("localization/ru_RU.json", "{\"dialog\":{\"ok\":\"Да\"}}");
			// Must come after the writes, so the texts of the new files are loaded.
			_ioc.getClass<ILocalization>().update();
		}

		public void Dispose()
		{
			_storage.removeFile("localization/en_US.json");
			_storage.removeFile("localization/ru_RU.json");
		}

		[Fact]
		public void texts_are_found_by_their_slash_path_and_an_unknown_key_shows_itself()
		{
			ILocalization localization = _ioc.getClass<ILocalization>();

			// Separate parts are joined into one path; an unknown key comes back as itself.
			Assert.Equal("Loot", localization.localizedOrKey("dialog", "reward", "title"));
			Assert.Equal("dialog/cancel", localization.localizedOrKey("dialog/cancel"));
			// Entries under the prefix come back with the prefix cut, deeper keys kept as slash
			// paths.
			Assert.Equal(new Dictionary<string, string> { { "ok", "OK" }, { "reward/title", "Loot" } }, localization.localesByPath("dialog/"));
		}

		[Fact]
		public void a_server_message_gets_its_bracketed_keys_replaced_and_reports_whether_any_was_known()
		{
			ILocalization localization = _ioc.getClass<ILocalization>();

			// Only [gold] is known and replaced; the unknown key and "[a b]" stay as they are, and
			// one known key is enough for true.
			Assert.True(localization.extractLocalizedStringFromMsg("[gold] +5 [dialog/none] [a b]", out string text));
			Assert.Equal("Gold +5 [dialog/none] [a b]", text);
			Assert.False(localization.extractLocalizedStringFromMsg("[dialog/none]", out text));
			Assert.Equal("[dialog/none]", text);
		}

		[Fact]
		public void a_locale_switch_reloads_the_texts_and_tells_the_listeners_unless_asked_not_to()
		{
			ILocalization localization = _ioc.getClass<ILocalization>();
			int changed = 0;
			localization.onLocaleChanged += () => changed++;

			localization.setLocale("ru_RU");
			// Setting the locale already in use fires no second event, so the count stays at 1.
			localization.setLocale("ru_RU");
			Assert.Equal("Да", localization.localizedOrKey("dialog/ok"));
			Assert.Equal(1, changed);

			localization.setLocale("en_US", fireEvent: false);
			Assert.Equal("OK", localization.localizedOrKey("dialog/ok"));
			Assert.Equal(1, changed);

			// After update(true) the test expects the key itself back, so the texts no longer
			// resolve.
			localization.update(true);
			Assert.Equal("dialog/ok", localization.localizedOrKey("dialog/ok"));
		}

		[Fact]
		public void a_place_gets_the_ending_of_the_current_locale()
		{
			// English endings: 11, 12 and 13 take "th", while 21 takes "st" and 112 takes "th".
			Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st", "112th" },
				Array.ConvertAll(new[] { 1, 2, 3, 4, 11, 12, 13, 21, 112 }, place => place.FormatPosition()));

			_ioc.getClass<ILocalization>().setLocale("ru_RU");
			Assert.Equal("2-е", 2.FormatPosition());
			// For de_DE the test expects the bare number.
			_ioc.getClass<ILocalization>().setLocale("de_DE");
			Assert.Equal("2", 2.FormatPosition());
		}
	}
}
