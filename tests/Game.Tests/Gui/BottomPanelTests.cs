using GameGUI;
using GameGUI.Other;
using GameGUI.Panels.Transition;
using Game.Tests.Utilities;
using UnityEngine;
using Xunit;

namespace Game.Tests.Gui
{
	/// <summary>The region's bottom panel when the player's flags lock a part of the game.</summary>
	public class BottomPanelTests
	{
		[Fact]
		public void a_tab_locked_by_its_flag_answers_with_a_requirement_tooltip_and_shows_no_buttons()
		{
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"flags\": {\"pvp_lock\": 1}}}"))
			{
				Assert.True(start.toFirstRegion());
				TransitionPanel panel = SceneObjects.SceneObjectInstance<TransitionPanel>.instance;
				TransitionButton pvp = panel.transform.Find("pvp").GetComponent<TransitionButton>();
				Assert.True(pvp.locker.lockedNotNull());
				Assert.False(panel.transform.Find("quest").GetComponent<TransitionButton>().locker.lockedNotNull());

				pvp.button.onClick.Invoke();

				Assert.NotNull(pvp.GetComponentInChildren<Tooltip>());
				Assert.False(panel.GetComponentInChildren<TransitionSubbutton>(true).gameObject.activeInHierarchy);
			}
		}
	}
}
