/*
 * Shows one tech-tree cabin in the ship scene: its localized name, buff icon, level, bonus value,
 * progress bars, lock and upgrade timer. A click on it moves the camera and then raises
 * onCabinClick. A caller sets the buff id through setCabinName and attaches the scene outline and
 * deck objects through addAdditionalGO. It then fills the visuals through setBuffInfo, which
 * stores the wrapper that setCurrentValues and setNextValues both read. The open and updated flags
 * are kept in fields so Start can push them to the animator. Selection toggles the outline and
 * broadcasts a visibility event, and the ship camera's onRestore clears it.
 */
using System;
using Data;
using Data.GameObjects;
using TMPro;
using Game.Cameras;
using GameGUI;
using GameGUI.Windows.TechTree;
using UnityEngine;
using UnityEngine.UI;

namespace Game.TechTree
{
	public class CabinInfo : MonoBehaviour, ICabinInfo
	{
		/// <summary>
		/// Raised with the buff id from setCabinName, from the callback of the camera move that a
		/// cabin click starts.
		/// </summary>
		public event Action<string> onCabinClick;

		/// <summary>
		/// Animator parameter names: Start and setBuffInfo both write the two bools, and only Start
		/// fires the init trigger.
		/// </summary>
		private const string AnimatorInit = "IsInit";
		private const string AnimatorOpened = "Opened";
		private const string AnimatorUpdated = "Updated";

		protected readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
		protected readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
		private readonly LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();

		[SerializeField]
		private Image buffImage;
		[SerializeField]
		private TextMeshProUGUI cabinName;
		[SerializeField]
		private TextMeshProUGUI level;
		[SerializeField]
		private GameObject progressGo;
		[SerializeField]
		private Image progress;
		[SerializeField]
		private Image progressNext;
		[SerializeField]
		private TextMeshProUGUI progressNum;
		[SerializeField]
		private RectTransform titleBackRect;
		[SerializeField]
		private GameObject lockImg;
		[SerializeField]
		private Text updateTimer;
		[SerializeField]
		private CabinInfoButtonRedirect cabinButton;
		[SerializeField]
		private Animator animator;
		[SerializeField]
		private Transform deckParent;
		[SerializeField]
		private CanvasGroup canvasGroup;

		private string _currentBuffId;
		private GameObject _outline;
		private GameObject _deck;

		/// <summary>
		/// Kept in fields so Start can apply them to the animator even when setBuffInfo ran before
		/// it.
		/// </summary>
		private bool _openedState;
		private bool _updatedState;

		private TechTreeBuffWrapper _techTreeBuff;

		private void Start()
		{
			cabinButton.onClick += cabinClicked;

			// Deactivating and reactivating re-runs OnDisable and OnEnable on this object and its
			// children before the animator is set up.
			gameObject.SetActive(false);
		    gameObject.SetActive(true);

			// Reapplies the flags stored by an earlier setBuffInfo, then fires the init trigger.
			animator.enabled = true;
			animator.SetBool(AnimatorOpened, _openedState);
			animator.SetBool(AnimatorUpdated, _updatedState);
			animator.SetTrigger(AnimatorInit);

			// Clears the selection whenever the ship camera restores; OnDestroy removes this
			// handler.
			SceneObjects.ShipCamera.instance.onRestore += removeSelect;
		}

		private void OnDestroy()
		{
			// The camera instance may already be gone during teardown, so the unsubscribe checks
			// for it first.
			if (SceneObjects.ShipCamera.instance != null)
			{
				SceneObjects.ShipCamera.instance.onRestore -= removeSelect;
			}
		}

		public void setCabinName(string buffId)
		{
			_currentBuffId = buffId;
			cabinName.text = _localization.instance.localizedOrKey(string.Format("player_tech_tree/cabin/{0}/name", buffId));
			if (titleBackRect != null && cabinName != null)
			{
				// Resizes the title background to fit the name text, passing 385 as a size
				// argument.
				GUIUtils.updateTitleSize(titleBackRect, cabinName, 385);
			}
		}

		public void addAdditionalGO(string outlineName, string deckName)
		{
			// Objects are found by scene-wide name; after the rename below, a later Find by the
			// original outline name will not return this object.
			_outline = GameObject.Find(outlineName);
			if (_outline != null)
			{
				_outline.transform.SetParent(transform);
				_outline.name = "outline";
				// Starts deselected, which also dispatches the visibility event.
				select(false);
			}
			_deck = GameObject.Find(deckName);
			if (_deck != null)
			{
				_deck.transform.SetParent(deckParent);
			}
		}

		public void setBuffInfo(TechTreeBuffWrapper techTreeBuff, long updateTime)
		{
			_techTreeBuff = techTreeBuff;

			buffImage.sprite = BuffIconHelper.getSprite(techTreeBuff.buffId);
			if (lockImg != null)
			{
				// Locked cabins show the lock and hide the title and progress bar.
				lockImg.SetActive(techTreeBuff.playerBuffData.status == TechTreeBuffStatus.locked);
			}
			titleBackRect.gameObject.SetActive(techTreeBuff.playerBuffData.status != TechTreeBuffStatus.locked);
			progressGo.SetActive(techTreeBuff.playerBuffData.status != TechTreeBuffStatus.locked);
			// Writes the level and bonus text from the wrapper just stored.
			setCurrentValues();
			// Both fills are fractions of max_level: level 2 of 5 gives 0.4 here and 0.6 for the
			// next bar.
			progress.fillAmount = (float)techTreeBuff.playerBuffData.current_lvl / techTreeBuff.playerBuffData.max_level;
			progressNext.fillAmount = (float)(techTreeBuff.playerBuffData.current_lvl + 1) / techTreeBuff.playerBuffData.max_level;

			// A positive updateTime means an upgrade is running, and only then is a countdown
			// timer created.
			if (updateTime > 0)
			{
				_guiTimer.instance.createUpdateTimer(GUITimerSettings
					.fromStop(updateTimer, updateTime)
					.apply(Common.TimeFormatter.formatTimeLong));
			}

			// Stored as well as sent to the animator so Start can apply them again.
			_openedState = techTreeBuff.playerBuffData.status != TechTreeBuffStatus.locked;
			_updatedState = updateTime > 0;

			animator.SetBool(AnimatorOpened, _openedState);
			animator.SetBool(AnimatorUpdated, _updatedState);
		}

		private void cabinClicked()
		{
			// Targets the cabin button's position with the x component of FovMinMaxDefault as the
			// fourth coordinate.
			Position4D cameraPos = new Position4D((Position3D)cabinButton.transform.position, SceneObjects.ShipCamera.instance.FovMinMaxDefault.x);

			// onCabinClick is raised from the callback given to the 0.5 second camera move, not at
			// click time.
			SceneObjects.ShipCamera.instance.animateChangePosition(cameraPos, 0.5f, delegate()
			{
				if (onCabinClick != null)
				{
					onCabinClick(_currentBuffId);
				}
			}, TargetScreenPosition.RightZoomed);
		}

		public void removeSelect()
		{
			select(false);
		}

		public void select(bool isSelect)
		{
			if (_outline != null)
			{
				// The outline is white and shown when selected, and black and hidden otherwise.
				_outline.GetComponent<MeshRenderer>().material.SetColor(ShaderCachedProperties._Color, isSelect ? Color.white : Color.black);
				_outline.SetActive(isSelect);
			}
			// Fired even when there is no outline, carrying the inverse of isSelect.
			_eventDispatcher.instance.executeEvent("change_cabins_visible", !isSelect);
		}

		public void setNextValues()
		{
		    // Shows the following level, e.g. "3/5" for a buff at level 2 of 5.
		    level.text = string.Format("{0}/{1}", _techTreeBuff.playerBuffData.current_lvl + 1, _techTreeBuff.playerBuffData.max_level);
			// Card-bonus buffs show the summed hero experience for that level; other buffs show
			// the level value as a percentage, e.g. 0.15 gives "+15%".
			if (_techTreeBuff.buffData.hasCardBonus())
			{
                var heroExp = new BonusesHelper.CardBonuses(_techTreeBuff.buffData.getHeroExp(_techTreeBuff.playerBuffData.current_lvl + 1));
                progressNum.text = string.Format("+{0}", heroExp.getSum());
            }
			else
			{
                progressNum.text = string.Format("+{0}%", _techTreeBuff.buffData.levels[_techTreeBuff.playerBuffData.current_lvl + 1] * 100f);
			}
		}

		public void setCurrentValues()
		{
            // Same layout as setNextValues, but for current_lvl.
            level.text = string.Format("{0}/{1}", _techTreeBuff.playerBuffData.current_lvl, _techTreeBuff.playerBuffData.max_level);
            if (_techTreeBuff.buffData.hasCardBonus())
            {
                var heroExp = new BonusesHelper.CardBonuses(_techTreeBuff.buffData.getHeroExp(_techTreeBuff.playerBuffData.current_lvl));
                progressNum.text = string.Format("+{0}", heroExp.getSum());
            }
            else
            {
                progressNum.text = string.Format("+{0}%", _techTreeBuff.buffData.levels[_techTreeBuff.playerBuffData.current_lvl] * 100f);
            }
        }

	    public void changeCabinVisible(bool isShow)
	    {
	        // Hides the cabin through transparency only; the object stays active.
	        canvasGroup.alpha = isShow ? 1 : 0;
	    }
	}
}
