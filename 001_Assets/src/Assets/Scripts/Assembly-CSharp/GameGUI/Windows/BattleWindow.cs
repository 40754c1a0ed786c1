/*
 * Shows the pre-battle screen: battle name and description, enemy portraits, rewards, an optional
 * captain profile, and a fight button that raises onAttack. Whether the tutorial is finished
 * decides in Awake if the close button is shown and if enemy portraits open an info menu. lockMe
 * and unlockMe hand the fight area to a LockableContainer, which is created on first lock and
 * reused after that.
 */
using System;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using GameGUI.Animations;
using GameGUI.ListView;
using GameGUI.Other;
using GameGUI.Widgets;
using TMPro;
using Quest = Game.Quest;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
	public class BattleWindow : GameplayWindow, IBattleView, ILockableView, IGUIDialog, IGUIView
	{
		[SerializeField]
		private Text _battleType;

		[SerializeField]
		private TextMeshProUGUI _battleName;

		[SerializeField]
		private Image _missionLocked;

		[SerializeField]
		private GameObject _descriptionText;

		[SerializeField]
		private GameObject _rewardsText;

		[SerializeField]
		private RewardPanel _rewardPanel;

		[SerializeField]
		private ItemsListView _enemiesList;

		[SerializeField]
		private Button _fightButton;

		[SerializeField]
		private GameObject captainGameObject;

		private HeroPortraitInfoMenu _heroInfoMenu;

		public LockableContainer locker { get; private set; }

		public Color titleColor
		{
			set
			{
				_battleName.color = value;
			}
		}

		public bool fightButtonActive
		{
			set
			{
				_fightButton.gameObject.SetActive(value);
			}
		}

		public event Action onAttack;

		public void battleType(string type, string id)
		{
			// The same type key and id are translated into the type label, the name and the
			// description.
			localization.translate(type, _battleType, id);
			localization.translate(type, _battleName, id);
			Text componentInChildren = _descriptionText.GetComponentInChildren<Text>();
			localization.translate(type, componentInChildren, id);
			// The description block is hidden when its translation comes out empty.
			_descriptionText.SetActive(!string.IsNullOrEmpty(componentInChildren.text));
		}

		public void setRewards(RecompenseHelper rewards, RecompenseHelper rewardAdditional = null)
		{
			RecompenseInfo info = rewards.getInfo();
			// Only the rewards caption is toggled; the panel always receives the data.
			_rewardsText.SetActive(!info.isEmpty);
			_rewardPanel.setRewards(rewards, rewardAdditional);
		}

		public void setEnemies(GOHero[] enemies)
		{
			// A null or empty array hides the list and leaves its old view model in place.
			if (enemies == null || enemies.Length == 0)
			{
				_enemiesList.gameObject.SetActive(value: false);
				return;
			}
			_enemiesList.viewModel = new ItemsListViewModel<GOHero>(new System.Collections.Generic.List<GOHero>(enemies));
			_enemiesList.gameObject.SetActive(value: true);
		}

		public void setCaptainVisible(bool visible)
		{
			captainGameObject.SetActive(visible);
		}

		private ProfileView createProfileView()
		{
			// A new profile widget is placed right after the captain placeholder on each call, so
			// each setCaptain adds one more.
			ProfileView profileView = guiLoader.instance.loadWidget<ProfileView>(captainGameObject.transform.parent);
			profileView.transform.SetSiblingIndex(captainGameObject.transform.GetSiblingIndex() + 1);
			profileView.init();
			return profileView;
		}

		public void setCaptain(long userId)
		{
			ProfileViewExtension.update(createProfileView(), userId.ToString());
		}

		public void setCaptain(long userId, Sprite avatar, string userName, ProfileStatus status, long last_online, bool locked)
		{
			ProfileView profileView = createProfileView();
			ProfileViewData profileViewData = new ProfileViewData();
			profileViewData.userId = userId;
			profileViewData.avatar = avatar;
			profileViewData.nickName = userName;
			profileViewData.status = status;
			profileViewData.last_online = last_online;
			profileViewData.nickNameColor = GUIConstant.ColorInfo;
			profileViewData.locked = locked;
			ProfileViewData data = profileViewData;
			profileView.update(data);
		}

		public void lockMe(string lockedText, LockReason reason)
		{
			// An existing container is reused. Each lock passes the lock image and the fight
			// button to init as its two object groups, then locks relative to the fight button's
			// parent.
			locker = (locker ?? new LockableContainer());
			locker.init(new GameObject[1]
			{
				_missionLocked.gameObject
			}, new GameObject[1]
			{
				_fightButton.gameObject
			});
			locker.lockMe(this, _fightButton.transform.parent, lockedText, null, reason);
		}

		public void unlockMe()
		{
			locker.unlockNotNull();
		}

		protected override void Awake()
		{
			base.Awake();
			// The flag is read once and captured by the renderer below, so a later change does not
			// affect this window.
			bool tutorialFinished = TheGame.ioc.getClass<IPlayerState>().state.getGlobalFlag(Quest.GlobalFlags.tutorial_finished);
			_closeButton.gameObject.SetActive(tutorialFinished);
			_enemiesList.onSetData += delegate(object data, GameObject go)
			{
				HeroPortrait component = go.GetComponent<HeroPortrait>();
				component.initFromCast(data, HeroPortrait.HeroPortraitSize.Medium);
				if (tutorialFinished)
				{
					// A single info menu is created from the first portrait and then attached to
					// every portrait after it.
					_heroInfoMenu = (_heroInfoMenu ?? HeroPortraitInfoMenu.load(component));
					HeroPortraitInfoMenu.append(component, _heroInfoMenu);
				}
				else
				{
					// Before the tutorial ends, enemy portraits cannot be clicked.
					component.interactable = false;
				}
			};
			_fightButton.onClick.AddListener(delegate
			{
				if (this.onAttack != null)
				{
					this.onAttack();
				}
			});
		}
	}
}
