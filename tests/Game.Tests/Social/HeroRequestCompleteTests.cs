using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.Chat;
using TMPro;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Social
{
	/// <summary>The player's hero-card request filled by clanmates: its window at the start, and the window of its donators.</summary>
	public class HeroRequestCompleteTests
	{
		[Fact]
		public void a_filled_hero_request_shows_its_cards_at_the_start_and_its_donators_on_demand()
		{
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"clan\": {\"requests_finalize\": {\"r9\": {\"hero\": \"gunner\", \"goal\": 6, \"count\": 6, \"info\": {\"1002\": 4, \"1003\": 2}}}}}}"))
			{
				Assert.True(start.toFirstRegion());
				// the prefab's text: the cards given of the goal
				field<TextMeshProUGUI>(UnityEngine.Resources.Load<RequestHeroCompleteWindow>("GUI/Dialogs/RequestHeroCompleteWindow"), "_labelComplete").text = "{0}/{1}";
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				// the start's dialogs (a system message, an offer) are closed: the request waits for an idle moment
				RequestHeroCompleteWindow window = null;
				Assert.True(start.runUntil(() =>
				{
					if (gui.currentWindow is GUIDialog dialog && !(dialog is RequestHeroCompleteWindow) && dialog.safeTimer.isSafe)
						dialog.close();
					return (window = gui.currentWindow as RequestHeroCompleteWindow) != null;
				}));
				Assert.Equal("6/6", field<TextMeshProUGUI>(window, "_labelComplete").text);

				Assert.True(start.runUntil(() => window.safeTimer.isSafe));
				field<Button>(window, "_showDonatorsBtn").onClick.Invoke();
				Assert.True(start.runUntil(() => gui.currentWindow is DonatorsWindow));
				Assert.Equal(2, field<int>(field<DonatorView>(gui.currentWindow, "_donatorView"), "size"));
			}
		}
	}
}
