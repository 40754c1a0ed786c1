/*
 * Base behaviour for dialogs: modal showing, fade and scale animations, guarded closing and
 * OK/cancel events. show raises onShow, starts the safe timer, shows the view, then raises onShown
 * when the appear animation ends, or at once without animation. Closing is blocked by the safe
 * timer unless forced; closeImpl runs just before onClosing fires, after which its subscribers are
 * cleared. The base close is deferred until the fade-out finishes. BlurSettings carries the blur
 * parameters a dialog exposes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	public abstract class GUIDialog : GUIView, IGUIDialog, Interfaces.GameGUI.IGUISpecialized
	{
		private const float FadeInTime = 0.15f;
		public const float FadeOutTime = 0.075f;

		public const float CloseDelta = 0.001f;

		public Action<GUIDialog> onShow { get; set; }

		public Action<GUIDialog> onShown { get; set; }

		public Action<GUIDialog> onHide { get; set; }

		public event Action<IGUIDialog> onClosing;
		public event Action onOk;
		public event Action onCancel;

		public bool isModal { get; set; }
		public virtual bool hidePrevious { get { return true; } }

		private readonly BlurSettings _blurSettings = new BlurSettings(0.003f, 1f);
		public virtual BlurSettings blurSettings { get { return _blurSettings;}}

		public virtual UIMode uiMode { get { return UIMode.Blur_Pause_Background_CameraOff; } }

		public virtual bool isCleanup { get { return false;}}

		/// <summary>
		/// Applied in Awake when not none; the applied value is kept in _winSpec and reapplied on
		/// every show.
		/// </summary>
		[SerializeField] private Interfaces.GameGUI.WindowSpecialized _winSpecialized;
		private Interfaces.GameGUI.WindowSpecialized _winSpec;

		[SerializeField] protected Image _topIcon;
		[SerializeField] private Image _background;
		[SerializeField] private Image _backIcon;

		[SerializeField] protected GameObject _loading;

		[SerializeField] protected Button _closeButton;

		protected virtual bool _allowAnimation { get { return true; } }

		/// <summary>
		/// True for every dialog except GameplayWindow; such windows also scale while fading and
		/// use easeInCubic on appearing.
		/// </summary>
		private bool _isFullScreenWindow;

		private bool _playedAppearAnimation;
		private float _openTime;

		private readonly LazyInjection<Animations.IGUIAnimation> _guiAnimation = new LazyInjection<Animations.IGUIAnimation>();
		/// <summary>
		/// Restarted on each show; until it reports safe, non-forced close, okHandle and
		/// cancelHandle do nothing.
		/// </summary>
		protected SafeTimeCounter _safeTimer = new SafeTimeCounter(500);

		public SafeTimeCounter safeTimer { get { return _safeTimer; } }
		public override bool isReady
		{
			get
			{
				return base.isReady;
			}
		}

		public bool loadingActive
		{
			set
			{
				if (_loading != null)
				{
					_loading.SetActive(value);
				}
			}
		}

		public Interfaces.GameGUI.WindowSpecialized windowSpecialized
		{
			set
			{
				GUIUtils.setTopIconWindowSpec(_topIcon, value);
				GUIUtils.setBackWindowSpec(_background, null, value);
				GUIUtils.setBackIconWindowSpec(_backIcon, value);

				_winSpec = value;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			if (_closeButton != null) _closeButton.onClick.AddListener(close);
			_isFullScreenWindow = !(this is GameplayWindow);

			if (_winSpecialized != Interfaces.GameGUI.WindowSpecialized.none) windowSpecialized = _winSpecialized;
		}

		public override void show()
		{
			show(isModal);
			if (_openTime != 0)
			{
				_openTime = Time.time;
			}
		}

		public virtual void show(bool isModal)
		{
			this.isModal = isModal;
			// The modal flag is stored even when the dialog is already showing.
			if (isShowed) return;

			if (onShow != null) onShow(this);

			_safeTimer.start();
			base.show();

			if (_allowAnimation)
			{
				playAppearAnimation(() =>
				{
					if (onShown != null) onShown(this);
				});
			} else
			{
				if (onShown != null) onShown(this);
			}

			if (_winSpec != Interfaces.GameGUI.WindowSpecialized.none) windowSpecialized = _winSpec;
			TryReady();
		}

		public override void hide()
		{
			// A modal dialog ignores hide, so onHide is not raised for it.
			if (isModal) return;
			if (onHide != null) onHide(this);
			base.hide();
		}

		public override void close()
		{
			float deltaTime = Time.time - _openTime;
			// Closes are ignored within CloseDelta of _openTime; otherwise the non-forced close
			// still goes through the safe timer.
			if (deltaTime > CloseDelta)
			{
				_openTime = 0;
				close(false);
			}
		}

		public override void onBackButton()
		{
			// Invokes the button's click, so its listeners run, and only while the button is
			// active in the hierarchy.
			if (_closeButton != null && _closeButton.gameObject.activeInHierarchy)
			{
				_closeButton.onClick.Invoke();
			}
		}

		public void close(bool force, bool withAnimation = true) 
		{
			if (!force)
			{
				if (!_safeTimer.isSafe)
				{
					return;
				}
			}
			
			// closeImpl and onClosing run only when onClosing has a subscriber; clearing it
			// afterwards makes each subscriber fire at most once.
			if (onClosing != null)
			{
				closeImpl();
				onClosing(this);
				onClosing = null;
			}
			
			// Unity's overloaded equality reports a destroyed object as null, so nothing runs if
			// the closing handlers destroyed the dialog.
			if (this == null || gameObject == null) return;

			if (_allowAnimation && withAnimation)
			{
				playDisappearAnimation(base.close);
			} else
			{
				base.close();
			}
		}

		public virtual void okHandle()
		{
			if (!_safeTimer.isSafe) return;

			// The OK event fires after close has been requested, not after the fade-out ends.
			close();
			executeOkEvent();
		}

		public virtual void cancelHandle()
		{
			if (!_safeTimer.isSafe) return;
			
			close();
			executeCancelEvent();
		}

		private void playAppearAnimation(Action onComplete)
		{
			_guiAnimation.instance.fadeObject(new Animations.FaderSettings { target = gameObject, time = FadeInTime, isFadeIn = true, easeType = _isFullScreenWindow ? iTween.EaseType.easeInCubic : iTween.EaseType.easeOutCubic, onComplete = onComplete });
			if (_isFullScreenWindow)
			{
				_guiAnimation.instance.scaleObject(new Animations.ScalingSettings { target = gameObject, time = FadeInTime, from = 0.5f, to = 1 });
			}
		}

		private void playDisappearAnimation(Action onComplete)
		{
			_guiAnimation.instance.fadeObject(new Animations.FaderSettings { target = gameObject, isFadeIn = false, time = FadeOutTime, onComplete = onComplete });
			if (_isFullScreenWindow)
			{
				_guiAnimation.instance.scaleObject(new Animations.ScalingSettings { target = gameObject, time = FadeInTime, from = 1f, to = 1.2f });
			}
		}

		protected void executeOkEvent()
		{
			if (onOk != null) onOk();
		}

		private void executeCancelEvent()
		{
			if (onCancel != null) onCancel();
		}

		protected virtual void closeImpl()
		{
		}
	}

	/// <summary>
	/// farStart is fixed for every instance; dialogs by default pass a farEnd of 0.003 and a
	/// farMaxCoC of 1.
	/// </summary>
	public class BlurSettings
	{
		public readonly float farStart = 0.002f;
		public readonly float farEnd;
		public readonly float farMaxCoC;

		public BlurSettings (float farEnd, float farMaxCoC)
		{
			this.farEnd = farEnd;
			this.farMaxCoC = farMaxCoC;
		}
	}
}
