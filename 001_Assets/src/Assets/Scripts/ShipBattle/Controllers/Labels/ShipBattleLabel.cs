/*
 * A battle label above a ship that shows either a simple one-player profile or a match view with a
 * friend and an enemy profile. Callers fill it with initSimpleLbl or initMatchLbl and switch views
 * with simpleLblActive and chageMatchLblActive. Fades go through the injected GUI animation
 * service, and scale pops go through iTween. Camera zoom shows or hides the profile descriptions,
 * and a failed profile click shakes an avatar only while its description is hidden. Match data
 * given while the object is inactive is kept and applied on the next OnEnable.
 */
using Game.MapObjects.Labels;
using UnityEngine;
using GameGUI.Animations;
using GameGUI;
using System;

namespace Game.ShipsBattle
{
	public class ShipBattleLabel: Label
	{	
		public const float FadeDuration = 0.5f;
		public const float ScaleDuration = 1f;
		public const float ShipYOffset = 100.0f;

		protected override Vector2 visibleOffset {get{ return new Vector2(1.5f,1.5f);}}
		/// <summary>
		/// Fades the simple label only when the value changes, so repeated sets don't restart the
		/// fade.
		/// </summary>
		public bool simpleLblActive
		{
			set
			{
				if (_simpleLblActivate != value)
				{
					_guiAnimation.instance.fadeObject (new FaderSettings ()
						{
							target = _simpleLabel,
							time = FadeDuration,
							isFadeIn = value
						});
					_simpleLblActivate = value;
				}
			}
		}

		[SerializeField]
		private UnityEngine.UI.Button _matchButton;
		[SerializeField]
		private GameObject _simpleLabel;
		[SerializeField]
		private ProfileView _simpleProfile;
		[SerializeField]
		private GameObject _simpleDescription;
		[SerializeField]
		private UnityEngine.UI.Image _simpleBorder;
		[SerializeField]
		private UnityEngine.UI.Image _simpleBorderStar;
		[SerializeField]
		private GameObject _matchLabel;
		[SerializeField]
		private ProfileView _matchProfileFriend;
		[SerializeField]
		private ProfileView _matchProfileEnemy;
		[SerializeField]
		private GameObject _matchProfileFriendDescription;
		[SerializeField]
		private GameObject _matchProfileEnemyDescription;
		[SerializeField]
		private UnityEngine.UI.Image _matchFriendBorder;
		[SerializeField]
		private UnityEngine.UI.Image _matchFriendBorderStar;
		[SerializeField]
		private GameObject _profileMatchs;
		[SerializeField]
		private GameObject _matchIcon;
		[SerializeField]
		private GameObject _progressIcon;
		[SerializeField]
		private GameObject _progressBar;
		[SerializeField]
		private UnityEngine.UI.RawImage _progressBarImage;
		[SerializeField]
		private float _fovToDescriptionState = 0f;
		[SerializeField]
		private TimerRound _timerRound;

		private float _timeStep;
		private bool _matchLblActivate;
		private bool _simpleLblActivate;
		private DataForUpdate _dataForNextEnabled;
		private readonly LazyInjection<IGUIAnimation> _guiAnimation = new LazyInjection<IGUIAnimation>();
		/// <summary>
		/// Starts as none so the first changeZoom call always applies a state.
		/// </summary>
		private descriptionStates _descriptionState = descriptionStates.none;

		private void OnEnable()
		{
			// Replays match data that initMatchLbl queued while the label was inactive.
			if (_dataForNextEnabled != null) {
				initMatchLbl (_dataForNextEnabled.userId1, _dataForNextEnabled.userId2, _dataForNextEnabled.attackerId, _dataForNextEnabled.onClick);
			}
		}

		public void initSimpleLbl(string userId, bool isEnemy)
		{
			_simpleProfile.update(userId, null, true);
			_simpleProfile.isStatusSync = true;
			// Removing before adding keeps a single subscription when the label is set up
			// repeatedly.
			_simpleProfile.onProfileClickFailed -= shakeSimpleAvatar;
			_simpleProfile.onProfileClickFailed += shakeSimpleAvatar;
			simpleLblActive = true;
			if (!isEnemy) 
			{
				// The player's own profile gets the action colour, other allies the info colour,
				// and enemies the warning colour; the star and custom border follow that colour.
				_simpleBorder.color = userId == _simpleProfile._selfUserId.ToString () ? GUIConstant.ColorAction : GUIConstant.ColorInfo;
			}
			else
			{
				_simpleBorder.color = GUIConstant.ColorWarningAdditional; 
			}
			_simpleBorderStar.color = _simpleBorder.color;
			_simpleProfile.updateСustomBorder (_simpleBorder.color);
		}

		public void initMatchLbl(string userId1, string userId2, string attackerId, Action onClick)
		{
			// An inactive object defers setup until OnEnable, while an active call drops any
			// queued data so it isn't replayed later.
			if (!gameObject.activeInHierarchy) {
				_dataForNextEnabled = new DataForUpdate () { attackerId = attackerId, onClick = onClick, userId1 = userId1, userId2 = userId2 };
				return;
			} else {
				_dataForNextEnabled = null;
			}
			_matchProfileFriend.update (userId1, null, true);
			_matchProfileFriend.isStatusSync = true;
			_matchProfileEnemy.isBattleMatchIcon = true;
			_matchProfileEnemy.update (userId2, null, true);
			_matchProfileEnemy.updateСustomBorder (GUIConstant.ColorWarningAdditional);
			_matchProfileEnemy.isStatusSync = true;
			_matchProfileFriend.onProfileClickFailed -= shakeFriendAvatar;
			_matchProfileFriend.onProfileClickFailed += shakeFriendAvatar;
			_matchProfileEnemy.onProfileClickFailed -= shakeEnemyAvatar;
			_matchProfileEnemy.onProfileClickFailed += shakeEnemyAvatar;
			Color borderColor = userId1 == _matchProfileFriend._selfUserId.ToString() ? GUIConstant.ColorAction : GUIConstant.ColorInfo;
			_matchFriendBorder.color = borderColor;
			_matchFriendBorderStar.color = borderColor;
			// The bar points one way when the friend is the attacker and is turned 180 degrees
			// otherwise.
			_progressBar.transform.localEulerAngles = new Vector3 (0, 0, userId1 == attackerId ? 0 : 180f);
			// Listeners are cleared first so the button invokes only the latest callback.
			_matchButton.onClick.RemoveAllListeners ();
			if (onClick != null) {
				_matchButton.onClick.AddListener (() => {
					onClick.Invoke ();
				});
			}
		}

		/// <summary>
		/// Shows the match label at once with the profiles hidden and pops the icon up from zero
		/// scale. iTween then calls showOtherMatchInfo on this object by its name string, so
		/// renaming that method breaks the chain.
		/// </summary>
		public void showMatchLbl()
		{
			_matchLblActivate = true;
			_guiAnimation.instance.fadeObject (new FaderSettings ()
				{
					target = _matchLabel,
					time = 0f,
					isFadeIn = true
				});
			_guiAnimation.instance.fadeObject (new FaderSettings ()
				{
					target = _profileMatchs,
					time = 0f,
					isFadeIn = false
				});
			_matchIcon.transform.localScale = Vector3.zero;			
			iTween.ScaleTo(_matchIcon, iTween.Hash("scale", new Vector3 (1f, 1f, 1f), "time", ScaleDuration, "easeType", iTween.EaseType.easeOutBack,
				"oncomplete", "showOtherMatchInfo", "oncompletetarget", gameObject,"ignoreTimeScale",true)); 
		}

		/// <summary>
		/// Activating an already active match label does nothing; deactivating always fades out,
		/// over the given time or FadeDuration otherwise.
		/// </summary>
		public void chageMatchLblActive(bool isActive, Nullable<float> time = null)
		{
			if (isActive && !_matchLblActivate) {
				showMatchLbl ();
			} else if (!isActive) {
				_guiAnimation.instance.fadeObject (new FaderSettings ()
					{
						target = _matchLabel,
						time = time.HasValue ? time.Value : FadeDuration,
						isFadeIn = false
					});
				_matchLblActivate = false;
			}
		}

		public void setTimer(int timeLeft, int timeDuration)
		{
			_timerRound.showRemaining (timeLeft, timeDuration, null);
		}

		private void showOtherMatchInfo()
		{
			_progressIcon.transform.localScale = new Vector3(1f, 1f, 1f) * 1.5f;			
			iTween.ScaleTo(_progressIcon, iTween.Hash("scale", new Vector3 (1f, 1f, 1f), "time", ScaleDuration, "easeType", iTween.EaseType.easeOutBack,"ignoretimescale",true));     
			_guiAnimation.instance.fadeObject (new FaderSettings ()
				{
					target = _profileMatchs,
					time = FadeDuration,
					isFadeIn = true
				});
		}

		protected override void changeZoom(float fov)
		{
			// At or below the threshold field of view (zoomed in) the descriptions are shown, and
			// above it they are hidden; the state check stops SetActive from repeating on every
			// call.
			if (fov <= _fovToDescriptionState && _descriptionState != descriptionStates.min) {
				_descriptionState = descriptionStates.min;
				_simpleDescription.SetActive (true);
				_matchProfileFriendDescription.SetActive(true);
				_matchProfileEnemyDescription.SetActive(true);
			} else if (fov > _fovToDescriptionState && _descriptionState != descriptionStates.max) {
				_descriptionState = descriptionStates.max;
				_simpleDescription.SetActive (false);
				_matchProfileFriendDescription.SetActive(false);
				_matchProfileEnemyDescription.SetActive(false);
			}
		}

		private void Update()
		{
			// Scrolls the progress texture left by one UV unit per second; a width of 3 shows
			// three widths of the texture across the bar.
			float oX = _progressBarImage.uvRect.x + (-1f) *Time.deltaTime;
			_progressBarImage.uvRect = new Rect(oX, 0, 3f, 1f);
		}

		private void shakeSimpleAvatar()
		{
			if (!_simpleDescription.activeSelf) {
				GUIUtils.shakeLock (_simpleProfile.gameObject);
			}
		}

		private void shakeFriendAvatar()
		{
			if (!_matchProfileFriendDescription.activeSelf) {
				GUIUtils.shakeLock (_matchProfileFriend.gameObject);
			}
		}

		private void shakeEnemyAvatar()
		{
			if (!_matchProfileEnemyDescription.activeSelf) {
				GUIUtils.shakeLock (_matchProfileEnemy.gameObject);
			}
		}

		private class DataForUpdate
		{
			public string userId1;
			public string userId2;
			public string attackerId;
			public Action onClick;
		}

		private  enum descriptionStates
		{
			max,
			min,
			none
		}
	}
}
