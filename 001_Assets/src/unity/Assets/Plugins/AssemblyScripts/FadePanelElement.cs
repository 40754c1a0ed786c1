/*
 * Drives a full-screen UI fade panel whose Image draws with a per-instance copy of its material. A
 * fade either changes plain opacity or animates a vignette radius, picked from the serialized
 * fadeSettings list. init must run first: it copies the material, binds each setting's delegates
 * to the matching material methods and selects the first setting. fadeIn and fadeOut both go
 * through fade, which starts a time-based coroutine after a scheduled delay. Completion writes the
 * end value, runs queued callbacks and deactivates the object after a fade out, while a native
 * load icon follows values below 0.15.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadePanelElement : MonoBehaviour {
	/// <summary>
	/// Duration in milliseconds handed to the native icon's start animation.
	/// </summary>
	private const int LoadIconAnimationMs = 200;

	[SerializeField]
	private RectTransform _iconMock;
	private ICoroutineState _fadeCoroutine;
	/// <summary>
	/// Bumped by every fade call; a delayed start runs its coroutine only if no later call has
	/// bumped it since, so rapid toggles keep just the newest request.
	/// </summary>
	private int _fadeVersion;
	private Material _faderMaterial;
	private FadeSettings _currentFadeSetting;
	private bool _useLoadIcon;
	/// <summary>
	/// _isFadeIn is the target state, set as soon as a fade starts; _isAnimate stays true until
	/// fadeComplete runs.
	/// </summary>
	private bool _isFadeIn;
	private bool _isAnimate;
	private bool _isIconAnimateStarted;
	public List<FadeSettings> fadeSettings = new List<FadeSettings>();
	[Tooltip ("Move to last sibling when used.")]
	public bool setAsLast = true;
	private LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
	private LazyInjection<IHomeThreadHelper> _homeThreadHelper = new LazyInjection<IHomeThreadHelper>();
	/// <summary>
	/// Callbacks waiting for the current fade to finish, run in arrival order by
	/// executeFadeComplete.
	/// </summary>
	private Queue<Action> _onFadeCompleteQueue = new Queue<Action>();

	public event Action onEnabledOrDisabled;
	
	public FadeMode fadeMode {
		get {
			// Requires init to have selected a setting first.
			return _currentFadeSetting.mode;
		}
		set {
			if (_currentFadeSetting != null && _currentFadeSetting.mode == value) {
				return;
			}

			// Switching mode runs the new setting's init delegate, e.g. Simple sets the vignette
			// radius to 2.
			_currentFadeSetting = fadeSettings.Find(setting => setting.mode == value);
			_currentFadeSetting.init();
		}
	}

	private void OnEnable() {
		if (onEnabledOrDisabled != null) {
			onEnabledOrDisabled();
		}
	}
	
	private void OnDisable() {
		if (onEnabledOrDisabled != null) {
			onEnabledOrDisabled();
		}
	}
	
	private void Update() {
		if (setAsLast) {
			transform.SetAsLastSibling();
		}
	}
	
	public void init() {
		Image faderImage = GetComponent<Image>();
		// Copying keeps fade property writes on this panel instead of every Image sharing the
		// asset material.
		_faderMaterial = new Material(faderImage.material);
		faderImage.material = _faderMaterial;

		for (int i = 0; i < fadeSettings.Count; i++) {
			switch (fadeSettings[i].mode) {
				case FadeMode.Simple:
					fadeSettings[i].getCurrentValue = getCurrentValueSimple;
					fadeSettings[i].setFade = setFadeSimple;
					fadeSettings[i].init = initSimple;
					break;
				case FadeMode.Vignette:
					fadeSettings[i].getCurrentValue = getCurrentValueVignette;
					fadeSettings[i].setFade = setFadeVignette;
					fadeSettings[i].init = initVignette;
					break;
			}
		}
		
		if (fadeSettings.Count > 0) {
			// Selecting the first listed mode also runs its init, so the material starts in that
			// mode's state.
			fadeMode = fadeSettings[0].mode;
		}
	}

	public void fadeIn(FadeMode? mode = null, float? time = null, Action onComplete = null, bool useLoadIcon = true) {
		// Already faded in or fading in: no new fade starts; the callback waits if the animation
		// is running, otherwise fires at once.
		if (_isFadeIn) {
			if (onComplete != null) {
				if (_isAnimate) {
					_onFadeCompleteQueue.Enqueue(onComplete);
				} else {
					onComplete();
				}
			}

			return;
		}
		
		if (mode != null) {
			fadeMode = mode.Value;
		}

		// An explicit time, in seconds, overrides the setting's fadeTime.
		fade(true, useLoadIcon, time != null ? time.Value : _currentFadeSetting.fadeTime, onComplete);
	}

	public void fadeOut(FadeMode? mode = null, float? time = null, Action onComplete = null) {
		if (!_isFadeIn) {
			if (onComplete != null) {
				if (_isAnimate) {
					_onFadeCompleteQueue.Enqueue(onComplete);
				} else {
					onComplete();
				}
			}

			return;
		}
		
		if (mode != null) {
			fadeMode = mode.Value;
		}

		// Passing null keeps _useLoadIcon as the last fade in left it.
		fade(false, null, time != null ? time.Value : _currentFadeSetting.fadeTime, onComplete);
	}

	/// <summary>
	/// Jumps straight to a normalized position, 0 for fadeFrom and 1 for fadeTo, and is ignored
	/// while animating. Example: value 0.5 writes the midpoint and leaves _isFadeIn unchanged,
	/// since only 0 or 1 update it.
	/// </summary>
	public void setFade(float value, bool ignoreMinimal) {
		if (_isAnimate) {
			return;
		}

		float fadeValue = Mathf.Lerp(_currentFadeSetting.fadeFrom, _currentFadeSetting.fadeTo, value);
		_currentFadeSetting.setFade(fadeValue);

		if (Math.Abs(value) < Mathf.Epsilon) {
			_isFadeIn = false;
		} else if (Math.Abs(value - 1) < Mathf.Epsilon) {
			_isFadeIn = true;
		}

		// At value 0 the panel hides unless ignoreMinimal is set.
		gameObject.SetActive(ignoreMinimal || value >= Mathf.Epsilon);
	}

	private void fade(bool isFadeIn, bool? useLoadIcon, float time, Action onComplete) {
		gameObject.SetActive(true);

		// Reversing direction mid-animation cancels the coroutine and flushes the old direction's
		// callbacks before the new callback is queued.
		if (_isFadeIn != isFadeIn && _isAnimate) {
			if (_fadeCoroutine != null) {
				_fadeCoroutine.cancel();
			}

			executeFadeComplete();
		}

		if (onComplete != null) {
			_onFadeCompleteQueue.Enqueue(onComplete);
		}

		_isFadeIn = isFadeIn;
		_isAnimate = true;

		if (useLoadIcon != null) {
			_useLoadIcon = useLoadIcon.Value;
		}
		
		int version = ++_fadeVersion;
		// The start waits 100 ms on the scheduler; the captured version drops it if another fade
		// was requested meanwhile.
		_scheduler.instance.schedule(100, x => {
			if (version == _fadeVersion) {
				// Seconds become milliseconds here; when the coroutine ends, fadeComplete runs.
				_fadeCoroutine = _homeThreadHelper.instance.executeCoroutine(animateFade(time * 1000, isFadeIn ? _currentFadeSetting.fadeTo : _currentFadeSetting.fadeFrom), fadeComplete);
			}
		}, null);
	}
	
	private IEnumerator animateFade(float time, float fadeTo) {
		DateTime currentTime = DateTime.Now;
		DateTime endAnimationTime = currentTime.AddMilliseconds(time);
		// Starting from the material's current value lets a reversed fade continue from where the
		// old one stopped.
		float fadeFrom = _currentFadeSetting.getCurrentValue();
		
		while (DateTime.Now < endAnimationTime) {
			// Example: time 500, 250 ms elapsed, so t is 0.5. The loop exits before reaching
			// fadeTo exactly.
			float value = Mathf.Lerp(fadeFrom, fadeTo, (float) ((DateTime.Now - currentTime).TotalMilliseconds / time)); 
			_currentFadeSetting.setFade(value);
			yield return null;
		}
	}

	private void fadeComplete() {
		_isAnimate = false;
		_homeThreadHelper.instance.executeCoroutine(fadeCompleteCoroutine());
	}

	private IEnumerator fadeCompleteCoroutine() {
		// Writes the exact end value that the timed loop can stop short of.
		_currentFadeSetting.setFade(_isFadeIn ? _currentFadeSetting.fadeTo : _currentFadeSetting.fadeFrom);
		yield return null;
		executeFadeComplete();

		// A fade started during the one-frame wait sets _isAnimate again, so the panel is not
		// hidden beneath it.
		if (!_isFadeIn && !_isAnimate) {
			gameObject.SetActive(false);
		}
	}

	private void executeFadeComplete() {
		// Dequeuing until empty also runs callbacks that a callback queues.
		while (_onFadeCompleteQueue.Count > 0) {
			Action actionOnComplete = _onFadeCompleteQueue.Dequeue();
			actionOnComplete();
		}
	}
	
	// Simple Fade
	private void initSimple() {
		_faderMaterial.SetFloat(ShaderCachedProperties._VignetteRadius, 2f); // Сделать радиус виньетки бесконечным.
	}
	
	private float getCurrentValueSimple() {
		return _faderMaterial.GetFloat(ShaderCachedProperties._FadeOut);
	}
	
	private void setFadeSimple(float value) {
		_faderMaterial.SetFloat(ShaderCachedProperties._FadeOut, value);
		updateIcon(value);
	}
	
	// Vignette
	private void initVignette() {
	}
	
	private float getCurrentValueVignette() {
		return _faderMaterial.GetFloat(ShaderCachedProperties._VignetteRadius);
	}
    
	private void setFadeVignette(float value) {
		_faderMaterial.SetFloat(ShaderCachedProperties._VignetteRadius, value);
	
		// Прозрачность до конца применяем вручную, иначе может пройти фрейм до момента прозрачности и появятся артефакты.
		if (value < 0.15f) {
			_faderMaterial.SetFloat(ShaderCachedProperties._FadeOut, 0f);
		} else {
			_faderMaterial.SetFloat(ShaderCachedProperties._FadeOut, 1f);
		}
		
		updateIcon(value);
	}

	private void updateIcon(float value) {
		if (_iconMock != null) {
			// Below 0.15 the icon starts once and its alpha tracks 1 minus value, e.g. 0.1 gives
			// 0.9.
			if (value < 0.15f) {
				if (_useLoadIcon) {
					if (!_isIconAnimateStarted) {
						_isIconAnimateStarted = true;
						float coordinatesMultiplier = Screen.height / 1536f; // Из-за маленького разрешения нативного плагина, а так как соотношение сторон одинаково, надо лишь отмасштабировать картинку.
						LoadIconPluginApi.startAnimation(LoadIconAnimationMs, 
							Mathf.RoundToInt(_iconMock.rect.width * coordinatesMultiplier), 
							Mathf.RoundToInt(_iconMock.rect.height * coordinatesMultiplier), 
							-Mathf.RoundToInt(_iconMock.anchoredPosition.x * coordinatesMultiplier), 
							Mathf.RoundToInt(_iconMock.anchoredPosition.y * coordinatesMultiplier));
					}

					LoadIconPluginApi.setIconAlpha(1f - value);
				} else if (_isIconAnimateStarted) {
					LoadIconPluginApi.stopAnimation();
					_isIconAnimateStarted = false;
				}
			} else {
				// At 0.15 or above the icon is stopped and the started flag cleared, so the next
				// low value starts it again.
				if (_useLoadIcon || _isIconAnimateStarted) {
					LoadIconPluginApi.stopAnimation();
				}

				_isIconAnimateStarted = false;
			}
		}
	}
}
