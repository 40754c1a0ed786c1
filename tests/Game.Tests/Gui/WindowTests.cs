/*
 * Opens a message box over the first region and checks its safe timer. An OK click right after the
 * box opens does not call the answer callback. Once safeTimer.isSafe, the same click answers and
 * closes the box.
 */
using Game.Tests.Utilities;
using GameGUI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Gui
{
	/// <summary>Windows of the running game through its GUI manager: a message box and its buttons.</summary>
	public class WindowTests
	{
		[Fact]
		public void a_message_box_opens_over_the_region_ignores_a_click_at_once_and_its_ok_button_then_answers_and_closes_it()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				bool answered = false;

				MessageBoxWindow.showMessage("dialog/message/description/event_not_found", () => answered = true);
				// The exact type check excludes subclasses of MessageBoxWindow, which the is test
				// alone would accept.
				Assert.True(start.runUntil(() => gui.currentWindow is MessageBoxWindow && gui.currentWindow.GetType() == typeof(MessageBoxWindow), 5));
				MessageBoxWindow box = (MessageBoxWindow) gui.currentWindow;

				box.okButton.onClick.Invoke();
				Assert.False(answered);
				Assert.True(start.runUntil(() => box.safeTimer.isSafe, 5));

				box.okButton.onClick.Invoke();
				start.runUntil(() => answered && !box.isActive, 5);

				Assert.True(answered);
				Assert.False(box.isActive);
			}
		}
	}
}
