/*
 * Sets up one transition control either as a color-tinted button or as a tab with hand-driven
 * color swaps. Both setups send clicks through runClickedOrTooltip, which runs the action when the
 * control is unlocked. When it is locked, that method shows a requirements tooltip and shakes the
 * lock icon instead. The lock state lives in a LockableContainer created on the first lockMe call
 * and reused after that.
 */
using System;
using Game.Quest;
using GameGUI.Other;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Game.Requirements;

namespace GameGUI.Panels.Transition
{
	public class TransitionButton : MonoBehaviour, ILockableView
	{
		[SerializeField] Image _lock;
		/// <summary>
		/// Looked up with GetComponent on every access.
		/// </summary>
		public ButtonExtended button { get { return GetComponent<ButtonExtended>(); } }

		public LockableContainer locker { get; private set; }

		readonly LazyInjection<IGUILoader> _guiLoader = new LazyInjection<IGUILoader>();
		readonly LazyInjection<IQuestLibrary> _questLibrary = new LazyInjection<IQuestLibrary>();

		public void lockMe(string lockedText, LockReason reason)
		{
			// Reuses an existing container, so repeated locks re-initialise the same one with the
			// lock image.
			locker = locker ?? new LockableContainer();
			locker.init(new[] { _lock.gameObject });
			locker.lockMe(reason: reason);
		}

		public void unlockMe()
		{
			locker.unlockNotNull();
		}

		public void initAsButton(string buttonName, Action onClick)
		{
			var colors = GUIConstant.colorBlockBackground(0.65f, 1f);
			var contentColors = GUIConstant.colorBlockContent(1f, 1f);

			Image backgound = GetComponent<Image>();
			TextMeshProUGUI text = gameObject.findChildRecursive<TextMeshProUGUI>("Text");
			Image icon = gameObject.findChildRecursive<Image>("Icon");
			Image lockIcon = gameObject.findChildRecursive<Image>("Locked");

			backgound.color = Color.white;
			button.colors = colors;
			if (icon != null)
			{
				button.addTargetGraphic(icon, contentColors);
			}
			if (text != null)
			{
				button.addTargetGraphic(text, contentColors);
			}
			if (lockIcon != null)
			{
				button.addTargetGraphic(lockIcon, contentColors);
			}
			button.onClickSingle += () =>
			{
				runClickedOrTooltip(buttonName, onClick);
			};
			button.transition = Selectable.Transition.ColorTint;

			// Button mode disables the TabButton. The deactivate and reactivate pair makes the
			// object's components go through Unity's disable and enable callbacks after the new
			// setup.
			GetComponent<TabButton>().enabled = false;
			gameObject.SetActive(false);
			gameObject.SetActive(true);
		}

		public void initAsTab(string buttonName, Action onClick)
		{
			var transition = button.gameObject.AddComponent<TransitionButtonColor>();
			transition.init(Color.black, Color.white, Color.white, TransitionPanel.InactiveColor);

			button.onDown += () => transition.swapColorToActive(true, 0.1f);
			button.onClick.AddListener(() =>
			{
				runClickedOrTooltip(buttonName, onClick);
			});
			// Releasing the press returns to the inactive color only while locked. Leaving the
			// control returns to it unless the tab is selected.
			button.onUp += () =>
			{
				if (locker.lockedNotNull())
					transition.swapColorToActive(false, 0.1f);
			};
			button.onExit += () =>
			{
				if (!GetComponent<TabButton>().isSelected)
					transition.swapColorToActive(false, 0.1f);
			};
			button.transition = Selectable.Transition.None;

			GetComponent<TabButton>().enabled = true;
		}

		void runClickedOrTooltip(string buttonName, Action onClick)
		{
			if (!locker.lockedNotNull())
			{
				onClick();
			}
			else
			{
				// The tooltip shows the level required by the quest library for the lock's flag,
				// so a locked state is expected to carry a lockingFlag value.
				var settings = new Tooltip.Settings(gameObject, "transition_requirements", buttonName, _questLibrary.instance.requirements(locker.lockingFlag.Value).level());
				Tooltip tooltip = _guiLoader.instance.loadPanel<Tooltip>(transform);
				tooltip.show(settings);
				GUIUtils.shakeLock(_lock.gameObject);
			}
		}
	}
}
