using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data;
using GameGUI.Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameGUI.Other
{
	public class SplashScreen : MonoBehaviour
	{
		private const string HintLocalizationsKey = "dialog/loading_hint";
		private const int HelpButtonFirstShowDuration = 10000;
		private const int HintChangeMilliseconds = 9000;

		public SimpleProgressBar progressBar;
		public TextMeshProUGUI progressBarLabel;
		public TextMeshProUGUI downloadedSize;
		public Canvas helpButtonCanvas;
		// на экране сообщение сервера об ошибке: обновление текстов его не стирает
		public bool isErrorNewMessage;

		[SerializeField] private GameObject _hintTextContainer;
		[SerializeField] private TextMeshProUGUI _hintText;

		private readonly LazyInjection<ITimer> _timer = new LazyInjection<ITimer>();
		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
		private readonly LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();
		private readonly LazyInjection<IWritableStorage> _storage = new LazyInjection<IWritableStorage>();

		private bool _prevShotPaused;
		private List<string> _hints;
		private List<string> _hintsShown = new List<string>();
		private bool _isHelpshiftShowed;

		private void Awake()
		{
			_hintTextContainer.SetActive(false);
			helpButtonCanvas.gameObject.SetActive(false);
		}

		private void Start()
		{
			_eventDispatcher.instance.addEventListener("prev_shot_paused", onPrevShotPaused);
			AudioHelper.fireAudioEvent("MuteSounds", AudioHelper.AudioEventType.General);
			_eventDispatcher.instance.executeEvent("shot_paused", null);
			_eventDispatcher.instance.executeEvent("gesture_hide", null);
			_localization.instance.onUpdated += updateHints;
			_localization.instance.onLocaleChanged += updateHints;

			GUIUtils.sort(GetComponent<Canvas>(), GUIConstant.Sorting.SplashScreen);
			progressBarLabel.text = TheGame.ioc.getClass<ILocalization>().localizedOrKey("loading/empty");
			updateHints();
		}

		private void OnDestroy()
		{
			_eventDispatcher.instance.removeEventListener("prev_shot_paused", onPrevShotPaused);
			AudioHelper.fireAudioEvent("UnmuteSounds", AudioHelper.AudioEventType.General);
			_eventDispatcher.instance.executeEvent("gesture_show", null);
			if (!_prevShotPaused)
			{
				_eventDispatcher.instance.executeEvent("shot_played", null);
			}

			_localization.instance.onUpdated -= updateHints;
			_localization.instance.onLocaleChanged -= updateHints;
		}

		public void Destroy()
		{
			Destroy(gameObject);
		}

		private void onPrevShotPaused(object data)
		{
			_prevShotPaused = (bool) data;
		}

		private void updateHints()
		{
			Dictionary<string, string> hintLocales = _localization.instance.localesByPath(HintLocalizationsKey);
			_hints = hintLocales == null || hintLocales.Values == null
					? new List<string>()
					: new List<string>(hintFilter(hintLocales));
			setLastHintShown();
			if (!isErrorNewMessage)
			{
				progressBarLabel.text = _localization.instance.localizedOrKey("loading/empty");
			}

			if (_hintTextContainer.activeSelf)
			{
				onHintTimer(null);
				return;
			}

			_hintTextContainer.SetActive(true);
			_timer.instance.createExecute(HintChangeMilliseconds, onHintTimer);
		}

		private static List<string> hintFilter(Dictionary<string, string> hintLocales)
		{
			string platformString = "noplatform";

#if UNITY_EDITOR
            platformString = "editor";
#endif
#if UNITY_ANDROID
			platformString = "android";
#endif
			var keys = hintLocales
					.Where(e =>
							!(
									!string.IsNullOrEmpty(e.Key) &&
									e.Key.StartsWith(HintLocalizationsKey) &&
									e.Key.Length > HintLocalizationsKey.Length + 1 &&
									e.Key[HintLocalizationsKey.Length] == '/' && !char.IsDigit(e.Key[HintLocalizationsKey.Length + 1])
							) // simple hint no platform in key, any platform
							|| e.Key.Substring(HintLocalizationsKey.Length + 1).StartsWith(platformString) // hint with platform in key, this platform
					)
					.Select(e => e.Value)
					.ToList();
			return keys;
		}

		private void setLastHintShown()
		{
			string hintToRepeatLast = null; // repeated hints check
			if (_hintsShown.Count != 0)
				hintToRepeatLast = _hintsShown[_hintsShown.Count - 1];

			_hintsShown.Clear();
			if (hintToRepeatLast != null && _hints.Remove(hintToRepeatLast))
				_hintsShown.Add(hintToRepeatLast);
		}

		private void onHintTimer(ITimerTask hintChangeTask)
		{
			if (_hints.Count == 0 && _hintsShown.Count != 0)
			{
				// no hints left to fade, repeat all hints
				var tmp = _hints;
				_hints = _hintsShown;
				_hintsShown = tmp;
			}

			if (_hintText == null || _hints.Count == 0)
			{
				_timer.instance.remove(hintChangeTask);
				if (_hintTextContainer != null)
				{
					_hintTextContainer.SetActive(false);
				}

				return;
			}

			int hintNumber = UnityEngine.Random.Range(0, _hints.Count);
			string hint = _hints[hintNumber];
			_hints.RemoveAt(hintNumber);
			_hintsShown.Add(hint);
			_hintText.text = StringInject.StringInjectExtension.injectAllKeys(hint);
		}

		public void showHelpButtonWithDelay()
		{
			if (!_storage.instance.fileExists("localsave/flag_helpshiftShowed"))
			{
				TheGame.ioc.getClass<IScheduler>().schedule(HelpButtonFirstShowDuration, obj =>
				{
					if (helpButtonCanvas != null && helpButtonCanvas.gameObject != null)
					{
						helpButtonCanvas.gameObject.SetActive(true);
					}
				});
				_storage.instance.writeText("localsave/flag_helpshiftShowed", string.Empty);
			}
			else
			{
				helpButtonCanvas.gameObject.SetActive(true);
			}
		}

		public void showHelp()
		{
			if (!_isHelpshiftShowed)
			{
				HelpshiftHelper.showConversation();
				HelpshiftInitialization helpshiftMono = FindObjectOfType<HelpshiftInitialization>();
				if (helpshiftMono != null)
				{
					helpshiftMono.onSessionEnd -= helpshiftSessionEnd;
					helpshiftMono.onSessionEnd += helpshiftSessionEnd;
				}

				_isHelpshiftShowed = true;
			}
		}

		private void helpshiftSessionEnd()
		{
			HelpshiftInitialization helpshiftMono = FindObjectOfType<HelpshiftInitialization>();
			if (helpshiftMono != null)
			{
				helpshiftMono.onSessionEnd -= helpshiftSessionEnd;
			}

			_isHelpshiftShowed = false;
		}
	}
}
