/*
 * Builds a profile window where the player picks a portrait from grouped avatars and opens a
 * rename dialog. Awake hides the template objects, then show clones them into one heading and one
 * container per group, wires portrait clicks and the rename button, and opens the dialog. The
 * highlighted portrait is kept in one field that both setPlayerAvatar and the profileAvatarImage
 * property use. That setter finds portraits by sprite name among those already built, so show must
 * run before it. Apply, rename opening and name edits are passed to listeners through events.
 */
using System;
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using Data.Server.Game;
using Game;
using Game.Auxiliary;
using GameGUI.Windows;
using StringInject;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Profile
{
	public class ProfileAvatarWindow : GUIDialog, IProfileEditView
	{
		private const string LogTag = "ProfileAvatarWindow";

		[SerializeField] private Image _profileAvatar;
		[SerializeField] private Text _profileName;

		[SerializeField] private Transform _portraits;
		[SerializeField] private TMPro.TextMeshProUGUI _groupNamePrefab;
		[SerializeField] private Transform _groupContainerPrefab;
		[SerializeField] private ProfileAvatar _avatarPrefab;

		[SerializeField] private Material _grayscaleMaterial;

		[SerializeField] private Button _applyButton;
		[SerializeField] private Button _changeNameButton;
		[SerializeField] private Image _changeNameButtonImg;

		[SerializeField] private GameObject _changeNameWindowGO;

		/// <summary>
		/// The portrait that is highlighted now, or null before the first selection;
		/// setPlayerAvatar uses it to give the previous portrait its own background back.
		/// </summary>
		private ProfileAvatar _currentSelected;
		private ChangeNameWindow _changeNameWindow;

		private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();

		public event Action onShowChangeName;
		public event Action onApply;
		public event Action<string> onNameEdit;

		public string profileName
		{
			get { return _profileName.text; }
			set { _profileName.text = value; }
		}

		public RecompenseHelper changeNamePrice { get; set; }

		public string profileAvatarImage
		{
			// Reports the choice as the name of the sprite copied into the main image, or an empty
			// string when no sprite is set yet.
			get { return _profileAvatar.sprite == null ? string.Empty : _profileAvatar.sprite.name; }
			set
			{
				// setting avatar
				var profileAvatars = _portraits.GetComponentsInChildren<ProfileAvatar>();
				// GetComponentsInChildren skips inactive objects, so only portraits activated by
				// show are searched, matched by sprite name, the same value the getter returns.
				var target = profileAvatars.find(avatar => avatar.avatar.sprite.name == value);
				if (target == null)
				{
					_log.instance.LogErrorFormat(LogTag, "portrait picture '{0}' not found, setting first one", value);

					// An unknown name is logged, then the first active portrait is used instead.
					target = profileAvatars[0];
				}

				setPlayerAvatar(target);
			}
		}

		protected override void Awake()
		{
			base.Awake();

			// disable prefabs
			_avatarPrefab.gameObject.SetActive(false);
			_groupNamePrefab.gameObject.SetActive(false);
			_groupContainerPrefab.gameObject.SetActive(false);

			// apply
			_applyButton.onClick.AddListener(() => onApply());
		}

		/// <summary>
		/// Each dictionary key is a group name that is translated for the heading and also picks
		/// the background: "default" gives white, "vip" the VIP reward color, any other the rare
		/// border color. Each call clones new headings, containers and portraits and removes none
		/// made by an earlier call.
		/// </summary>
		public void show(Dictionary<string, List<AvatarWrapper>> avatars, bool editNameAvailable)
		{
			var rare = GUIConstant.settings.rarityColors(GOHeroRarity.rare);
			// for each wardrobe group (default Vip)
			foreach (var wardrobeGroup in avatars)
			{
				var groupName = wardrobeGroup.Key;
				localization.translate(_groupNamePrefab, groupName);
				// The template is translated and then cloned, so each heading keeps the text set
				// just before it was duplicated.
				GUIUtils.dupe(_groupNamePrefab).gameObject.SetActive(true);

				// for each avatar creating instance
				var wardrobeAvatars = wardrobeGroup.Value;
				var groupContainer = GUIUtils.dupe(_groupContainerPrefab);

				for (int i = 0; i < wardrobeAvatars.Count; i++)
				{
					var wardrobeAvatar = wardrobeAvatars[i];
					var avatar = GUIUtils.dupe(_avatarPrefab);
					var sprite = GUIConstant.getAvatar(wardrobeAvatar.template.image_id);

					// Objects are named by avatar id, while profileAvatarImage looks portraits up
					// by sprite name.
					avatar.name = wardrobeAvatar.id;
					avatar.avatar.sprite = sprite;

					//if avatar state available adding click event
					if (wardrobeAvatar.available)
						avatar.onClick += () => setPlayerAvatar(avatar);
					else
						avatar.avatar.material = _grayscaleMaterial;

					// The requirement tooltip is added whether or not the avatar is available, so
					// a greyed-out portrait still answers clicks with its requirement text.
					if (!String.IsNullOrEmpty(wardrobeAvatar.template.open_message))
						appendRequirementsTooltip(avatar, wardrobeAvatar.template.open_message);

					// backColor is stored so setPlayerAvatar can restore it when another portrait
					// is selected.
					avatar.backColor =
						groupName == "default" ? Color.white :
						groupName == "vip" ? GUIConstant.settings.miscellaniosColors.vipRewardsColor :
						rare.levelBorder;

					avatar.back.color = avatar.backColor;
					avatar.transform.SetParent(groupContainer);
					avatar.gameObject.SetActive(true);
				}

				groupContainer.gameObject.SetActive(true);
			}

			// Clearing first leaves exactly one click handler on the rename button when show is
			// called again.
			_changeNameButton.onClick.RemoveAllListeners();

			if (editNameAvailable)
				_changeNameButton.onClick.AddListener(showChangeName);
			else
				_changeNameButton.onClick.AddListener(() =>
					{
						var settings = new Tooltip.Settings(_changeNameButton.gameObject, "profile_rename_unable");
						var tooltip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(_changeNameButton.transform);
						tooltip.show(settings);
					});

			_changeNameButtonImg.sprite = editNameAvailable ? GUIConstant.ButtonAction : GUIConstant.ButtonLocked; 

			// Calls the parameterless show, not this overload, to display the dialog.
			show();
		}

		private void showChangeName()
		{
			// The rename window is created on first use as a child of this window and reused
			// afterwards.
			if (_changeNameWindow == null)
			{
				var go = UnityEngine.Object.Instantiate(_changeNameWindowGO, transform);
				_changeNameWindow = go.GetComponent<ChangeNameWindow>();
			}

			if (onShowChangeName != null) onShowChangeName();

			_changeNameWindow.currentName = _profileName.text;
			_changeNameWindow.descriptionLoc = "profile";
			_changeNameWindow.price = changeNamePrice;

			// Removing before adding keeps a single handler however many times the rename window
			// is opened.
			_changeNameWindow.onNameChange -= onNameEdit;
			_changeNameWindow.onNameChange += onNameEdit;

			_changeNameWindow.show();
		}

		private void appendRequirementsTooltip(ProfileAvatar target, string pathInject)
		{
			var tooltipSettings = new Tooltip.Settings(Tooltip.Type.avatar_requirements, pathInject, target.gameObject);

			var button = target.gameObject.GetComponent<Button>();
			// The tooltip panel is loaded under the portrait again on each click of its Button.
			button.onClick.AddListener(() =>
				{
					var tooltip = guiLoader.instance.loadPanel<Tooltip>(target.transform);
					tooltip.show(tooltipSettings);
				});
		}

		/// <summary>
		/// Choosing the current portrait does nothing. Otherwise the old one is untoggled and gets
		/// its stored background back, and the new one is toggled and tinted with the action color.
		/// Its sprite then becomes the profile image.
		/// </summary>
		private void setPlayerAvatar(ProfileAvatar donor)
		{
			if (donor == _currentSelected)
				return;

			if (_currentSelected != null)
			{
				_currentSelected.setToggle(false);
				_currentSelected.back.color = _currentSelected.backColor;
			}

			donor.setToggle(true);
			donor.back.color = GUIConstant.ColorAction;
			_currentSelected = donor;

			_profileAvatar.sprite = donor.avatar.sprite;
		}
	}
}
