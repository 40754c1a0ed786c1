/*
 * Creates a clan through IClanModel twice and listens on onClanChangeFailed to learn whether the
 * word filter refused the name.
 */
using Game.Tests.Utilities;
using GameGUI.Windows.Clan;
using Xunit;

namespace Game.Tests.Social
{
	/// <summary>The profanity filter (the word lists offensive_words_&lt;locale&gt;) on a clan's name, from the start.</summary>
	public class ProfanityFilterTests
	{
		[Fact]
		public void a_clan_name_with_an_offensive_word_is_refused_and_one_without_it_passes_the_filter()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				IClanModel model = start.ioc.getClass<IClanModel>();
				string failed = null;
				// The failure reason, if any, arrives through this event.
				model.onClanChangeFailed += reason => failed = reason;

				model.clanCreate(new Data.Server.Clan.ClanCreateParams("The Da-mn Crew", Data.Server.Clan.ClanType.tpublic, "back_1;col_1;emb_1;col_2", "en", "0", "0"));

				// The hyphenated spelling is still caught.
				Assert.Equal("dialog/message/description/bad_words_found", failed);

				// The reset keeps a reason left from the first call from deciding the second
				// check, which excludes only the bad-words reason.
				failed = null;
				model.clanCreate(new Data.Server.Clan.ClanCreateParams("The Dam Crew", Data.Server.Clan.ClanType.tpublic, "back_1;col_1;emb_1;col_2", "en", "0", "0"));
				Assert.NotEqual("dialog/message/description/bad_words_found", failed);
			}
		}
	}
}
