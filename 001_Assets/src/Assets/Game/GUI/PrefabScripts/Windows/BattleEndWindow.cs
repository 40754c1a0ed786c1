/*
 * Builds the end-of-battle dialog from data a caller pushes in through its setters: the heroes
 * before and after the fight, at most one kind of progress panel, the rewards, and a button mode.
 * The window then reports the player's choice back through onNextBattle, onRepeat and
 * onClaimButton. Awake wires the hero list renderer and the three buttons once. setNoProgress and
 * setRewards also drive animator booleans: a section that stays hidden gets its "appeared" flag
 * set to true straight away. The building and boss setters share one simple progress panel field,
 * while encounter progress has its own panel.
 */
using System;
using System.Collections.Generic;
using Common;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Battle;
using GameGUI.Animations;
using GameGUI.ListView;
using GameGUI.Widgets;
using Interfaces.GameGUI;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
	public class BattleEndWindow : GUIDialog, IBattleEndWindow, IGUIDialog, IGUIView
	{
		private const string ClaimText = "Claim";

		private const string NextText = "Next";

		/// <summary>
		/// Animator boolean raised by setNoProgress; setRewards writes its own "RewardsAppeared"
		/// parameter inline.
		/// </summary>
		private const string ProgressValuesAppeared = "ProgressAppeared";

		[SerializeField]
		private Text titleText;

		[SerializeField]
		private ItemsListView heroesList;

		[SerializeField]
		private AnimatorController _animatorController;

		[SerializeField]
		private GameObject progressContainer;

		[SerializeField]
		private Transform progressTitle;

		[Header("Tournaments Progress")]
		[SerializeField]
		private GameObject tournamentsObject;

		[SerializeField]
		private Text placeText;

		[SerializeField]
		private Image arrowUp;

		[SerializeField]
		private Image arrowDown;

		[Header("Rewards")]
		[SerializeField]
		private GameObject _rewards;

		[SerializeField]
		private RewardPanel _rewardPanel;

		/// <summary>
		/// Passed by ref to ProgressPanelSimple.load, which stores the panel here;
		/// setBuildingProgress and setBossProgress both reuse it.
		/// </summary>
		private ProgressPanelSimple _progressSimple;

		private ProgressPanelEncounter _progressEncouter;

		[Header("Buttons")]
		[SerializeField]
		private ButtonExtended _claimButton;

		[SerializeField]
		private Button nextBattleButton;

		[SerializeField]
		private Button retryButton;

		public override UIMode uiMode => (UIMode)320;

		public event Action onNextBattle;

		public event Action onRepeat;

		public event Action onClaimButton;

		/// <summary>
		/// Errors go to the IoC-registered log, tagged with the runtime type name, so subclasses
		/// log under their own name.
		/// </summary>
		public void onError(string error)
		{
			TheGame.ioc.getClass<ILog>().LogError(GetType().ToString(), error);
		}

		public string title
		{
			set
			{
				// The value is a localization key, not display text; GUILocalized translates it
				// into titleText.
				GetComponent<GUILocalized>().translate(value, titleText);
			}
		}

		public Vector3 claimButtonPosition => _claimButton.transform.position;

		public void setPlayerHeroes(List<PlayerHeroChange> heroes)
		{
			heroesList.viewModel = new ItemsListViewModel<PlayerHeroChange>(heroes);
		}

		public void setEncounterProgress(int previousLevel, int currentLevel, int maxLevel)
		{
			// The ref argument lets load place the encounter panel under progressTitle and keep it
			// in the field before show is called on it.
			ProgressPanelEncounter.load(progressTitle, ref _progressEncouter);
			_progressEncouter.show(maxLevel, previousLevel, currentLevel);
		}

		public void setBuildingProgress(int overallTime, int oldTime, int additionalTime)
		{
			ProgressPanelSimple.load(progressTitle, ref _progressSimple);
			_progressSimple.setBuildingProgressReceived(overallTime, oldTime, additionalTime);
		}

		public void setBossProgress(int initialValue, int currentValue, int maxValue)
		{
			ProgressPanelSimple.load(progressTitle, ref _progressSimple);
			_progressSimple.setBossProgress(initialValue, currentValue, maxValue);
		}

		public void setTournamentProgress(int oldPlace, int newPlace, int raitingDiff)
		{
			tournamentsObject.SetActive(value: true);
			placeText.text = PositionFormatter.FormatPosition(newPlace);
			// An oldPlace of 0 counts as having no earlier place and always shows the up arrow.
			// For example, old 5 and new 3 shows up, old 3 and new 5 shows down, and old 4 and new
			// 4 shows neither.
			arrowUp.gameObject.SetActive(oldPlace == 0 || newPlace < oldPlace);
			arrowDown.gameObject.SetActive(oldPlace != 0 && newPlace > oldPlace);
		}

		public void setNoProgress()
		{
			progressContainer.SetActive(value: false);
			// The progress container is hidden and ProgressAppeared is set true in the same step,
			// so the animator does not wait on a section that never shows.
			_animatorController.setParameter(AnimatorParameter.booling(ProgressValuesAppeared, value: true));
		}

		public void setRewards(RecompenseHelper rewards, RecompenseHelper rewardsAdditional)
		{
			bool flag = !rewards.getInfo().isEmpty;
			_rewards.gameObject.SetActive(flag);
			_rewardPanel.setRewards(rewards, rewardsAdditional);
			// The flag is the inverse of the panel's visibility: empty rewards hide the panel and
			// set RewardsAppeared true, non-empty rewards leave it false.
			_animatorController.setParameter(AnimatorParameter.booling("RewardsAppeared", !flag));
		}

		public void setButtons(BattleEndMode battleEndMode)
		{
			// In Claim mode the close button starts hidden; the claim click handler in Awake swaps
			// the two buttons so the player must claim before closing.
			_closeButton.gameObject.SetActive(battleEndMode == BattleEndMode.Continue || battleEndMode == BattleEndMode.Retry || battleEndMode == BattleEndMode.NextBattle);
			_claimButton.gameObject.SetActive(battleEndMode == BattleEndMode.Claim);
			// Retry and NextBattle label the close button "exit", while Continue and Claim label
			// it "continue". Both strings are localization keys.
			string text = (battleEndMode == BattleEndMode.Retry || battleEndMode == BattleEndMode.NextBattle) ? "exit" : "continue";
			GetComponent<GUILocalized>().translate(text, _closeButton.GetComponentInChildren<Text>());
			nextBattleButton.gameObject.SetActive(battleEndMode == BattleEndMode.NextBattle);
			retryButton.gameObject.SetActive(battleEndMode == BattleEndMode.Retry);
		}

		public void setSpecWindow(BattleType type)
		{
			// Boss maps to Clan; Tournament, ClanWar, PvPShip and PVPBuilding map to Pvp;
			// HardModeEncounter maps to HardMode; any other type falls back to Pve.
			switch (type)
			{
			case BattleType.Boss:
				windowSpecialized = WindowSpecialized.Clan;
				break;
			case BattleType.Tournament:
			case BattleType.ClanWar:
			case BattleType.PvPShip:
			case BattleType.PVPBuilding:
				windowSpecialized = WindowSpecialized.Pvp;
				break;
			case BattleType.HardModeEncounter:
				windowSpecialized = WindowSpecialized.HardMode;
				break;
			default:
				windowSpecialized = WindowSpecialized.Pve;
				break;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Runs for each list item; data is expected to be a PlayerHeroChange from
			// setPlayerHeroes.
			heroesList.onSetData += delegate(object data, GameObject go)
			{
				PlayerHeroChange heroChange = data as PlayerHeroChange;
				HeroPortrait portrait = go.GetComponent<HeroPortrait>();
				// Each portrait gets a freshly duplicated stamina widget, so every rebind of the
				// list adds one.
				GUIUtils.dupe(HeroPortraitStamina.prefab()).init(portrait, false, 4f);
				portrait.heroTo = heroChange.heroAfter;
				portrait.interactable = false;
				// The portrait is drawn from the pre-battle hero, with heroTo holding the
				// post-battle state it moves toward.
				portrait.initFromCast(heroChange.heroBefore, HeroPortrait.HeroPortraitSize.Medium);
				portrait.animateAppear();
			};
			_claimButton.onClick.AddListener(delegate
			{
				_closeButton.gameObject.SetActive(value: true);
				_claimButton.gameObject.SetActive(value: false);
				if (this.onClaimButton != null)
				{
					this.onClaimButton();
				}
			});
			nextBattleButton.onClick.AddListener(delegate
			{
				if (this.onNextBattle != null)
				{
					this.onNextBattle();
				}
			});
			retryButton.onClick.AddListener(delegate
			{
				if (this.onRepeat != null)
				{
					this.onRepeat();
				}
			});
		}
	}
}
