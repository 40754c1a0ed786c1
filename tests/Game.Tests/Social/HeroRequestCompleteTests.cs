using System.Collections.Generic;
using Data.GameObjects.Clan;
using System.Linq;
using Game.Mission;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.Chat;
using GameGUI.Windows.Clan;
using TMPro;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Social
{
	/// <summary>The player's hero-card request filled by clanmates: its window at the start, and the window of its donators; a clanmate's request in the clan chat.</summary>
	public class HeroRequestCompleteTests
	{
		// the clanmate's request r2 of the world (world/clan.json) at 4 of its 6 cards, its message in the clan room
		private const string RequestInChat = @"{""player"": {""clan"": {""requests"": {""r2"": {""data"": {""count"": 4, ""info"": {""1003"": 4}}}}}},
			""chat"": {""rooms"": {""clan_c1"": {""message"": [{""chunk"": 1, ""chunk_ident"": 0, ""date"": 1764547600, ""user_id"": 1002,
			""message"": ""request_id:r2"", ""type"": ""text"", ""status"": ""sent"", ""room_id"": ""clan_c1"", ""reports_cnt"": 0}]}}}}";

		[Fact]
		public void cards_given_to_a_clanmates_request_update_its_message_in_the_clan_chat_till_it_is_filled()
		{
			using (ServerStart start = ServerStart.withWorldParts(RequestInChat))
			{
				Assert.True(start.toFirstRegion());
				// The start's windows are closed so they do not cover the chat.
				Assert.True(start.closeWindows());
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				IPlayerState player = start.ioc.getClass<IPlayerState>();
				IRequestHeroModel model = start.ioc.getClass<IRequestHeroModel>();
				RegionPresenter region = UnityEngine.Object.FindObjectOfType<RegionPresenter>();
				field<Button>(field<ChatButton>(region, "_chatBtn"), "_chatBtn").onClick.Invoke();
				Assert.True(start.runUntil(() => gui.currentWindow is ChatWindow));
				ChatWindow window = (ChatWindow) gui.currentWindow;
				UnityEngine.Engine.frame(); // the window's Start
				field<List<ChatToggle>>(window, "_roomsMenu").First(toggle => toggle.id == "clan_c1").isOn = true;
				// Inactive children are searched too. The message is the one holding request r2.
				System.Func<ChatMessage> request = () => window.GetComponentsInChildren<ChatMessage>(true).FirstOrDefault(x => x.Data != null && x.Data.requestId == "r2");
				Assert.True(start.runUntil(() => request() != null));
				// Each card given costs one of the gunner's exp.
				int cards = player.state.heroes.by_id["gunner"].exp;

				// (the chat fills a request's message from the request's changes only: the first card is given through the model)
				model.donateHero("r2", null);
				// The model's card brings r2 from 4 to 5 of 6.
				Assert.True(start.runUntil(() => field<Text>(request(), "_counts").text == "5/6"));

				// the message's own button gives the last card: the filled request leaves the chat
				field<ButtonExtended>(request(), "_donateBtn").onClick.Invoke();
				Assert.True(start.runUntil(() => !ChatTests.shown(window).Any(x => x.requestId == "r2")));
				Assert.Equal(RequestStatus.apply, player.state.clan.requests["r2"].status);
				// Two cards were given, so the gunner's exp is down by 2 and the request is
				// applied.
				Assert.Equal(cards - 2, player.state.heroes.by_id["gunner"].exp);

				// a card for the filled request is refused
				model.donateHero("r2", null);
				// A fixed wait, since a refused card changes nothing to wait for.
				start.runUntil(() => false, 1);
				Assert.Equal(cards - 2, player.state.heroes.by_id["gunner"].exp);
			}
		}

		[Fact]
		public void a_filled_hero_request_shows_its_cards_at_the_start_and_its_donators_on_demand()
		{
			// A finalized request r9 of the gunner: 6 of 6 cards from two donators.
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"clan\": {\"requests_finalize\": {\"r9\": {\"hero\": \"gunner\", \"goal\": 6, \"count\": 6, \"info\": {\"1002\": 4, \"1003\": 2}}}}}}"))
			{
				Assert.True(start.toFirstRegion());
				// the prefab's text: the cards given of the goal
				field<TextMeshProUGUI>(UnityEngine.Resources.Load<RequestHeroCompleteWindow>("GUI/Dialogs/RequestHeroCompleteWindow"), "_labelComplete").text = "{0}/{1}";
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				// the start's dialogs (a system message, an offer) are closed: the request waits for an idle moment
				RequestHeroCompleteWindow window = null;
				// Other dialogs are closed once their safe timer passes, until the request's
				// window is the one shown.
				Assert.True(start.runUntil(() =>
				{
					if (gui.currentWindow is GUIDialog dialog && !(dialog is RequestHeroCompleteWindow) && dialog.safeTimer.isSafe)
						dialog.close();
					return (window = gui.currentWindow as RequestHeroCompleteWindow) != null;
				}));
				Assert.Equal("6/6", field<TextMeshProUGUI>(window, "_labelComplete").text);

				// The donators button is pressed only after the window's safe timer passes.
				Assert.True(start.runUntil(() => window.safeTimer.isSafe));
				field<Button>(window, "_showDonatorsBtn").onClick.Invoke();
				Assert.True(start.runUntil(() => gui.currentWindow is DonatorsWindow));
				// Two donators gave to r9, so the view holds two.
				Assert.Equal(2, field<int>(field<DonatorView>(gui.currentWindow, "_donatorView"), "size"));
			}
		}
	}
}
