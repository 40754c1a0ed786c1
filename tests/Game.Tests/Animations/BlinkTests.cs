/*
 * Checks one glint: it crosses its button while the button's CanvasGroup is interactable, and its
 * Image is switched off within a frame once the button stops being interactable.
 */
using Game.Tests.Utilities;
using GameGUI.Animations;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Animations
{
	/// <summary>The glint that runs across an interactable button, and hides while the button is not interactable.</summary>
	public class BlinkTests
	{
		[Fact]
		public void the_glint_runs_across_its_parent_only_while_the_parent_is_interactable()
		{
			GameStart.run();
			GameObject button = new GameObject("button", typeof(RectTransform), typeof(CanvasGroup));
			button.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 50);
			GameObject glint = new GameObject("glint", typeof(RectTransform), typeof(Image));
			glint.transform.SetParent(button.transform);
			glint.GetComponent<RectTransform>().sizeDelta = new Vector2(20, 20);
			glint.AddComponent<BlinkEffect>();

			// 220 is the button's width of 200 plus the glint's width of 20; the glint has to
			// reach that x within 60 steps.
			Assert.True(Engine.runUntil(() => glint.GetComponent<RectTransform>().anchoredPosition.x >= 220f, 60));
			Assert.True(glint.GetComponent<Image>().enabled);

			button.GetComponent<CanvasGroup>().interactable = false;
			Engine.frame();
			Assert.False(glint.GetComponent<Image>().enabled);
		}
	}
}
