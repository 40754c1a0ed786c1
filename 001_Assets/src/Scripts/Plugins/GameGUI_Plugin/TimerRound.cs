/*
 * Round timer widget made of a text, a fill image, an optional background and an optional tooltip.
 * Start adds a tooltip listener to _fill's Button only when _tooltipState is set. It then always
 * adds a listener that calls OnPointerClick with null, and showTooltip triggers both listeners.
 * Each show* method registers a GUI timer bound to _text. Every tick, that timer stores the
 * remaining time in _value, sets the fill to remaining/duration clamped to [_timerMin, _timerMax]
 * (inverted when _timerRevert is set) and returns the display string. When the timer completes,
 * any open tooltip is closed.
 */
using System;
using Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI
{

public class TimerRound : MonoBehaviour
{
	[SerializeField] private Text _text;
	[SerializeField] private Image _fill;
	[SerializeField] private Image _back;

	[SerializeField] private GameObject _tooltipObject;
	[SerializeField] private string _tooltipState;
	[SerializeField] private bool _tooltipPossibleMultiLanguagesDescription;
	[SerializeField] private bool _timerRevert;
	[SerializeField] private float _timerMin;
	[SerializeField] private float _timerMax = 1f;

	public Action<PointerEventData> OnPointerClick;
	public Action onPreShowTooltip;

	public string preTimerInjection { get; set; }

	private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

	private TimeSpan _value;
	private Tooltip _toolTip;

	private void Start()
	{
		if (!string.IsNullOrEmpty(_tooltipState))
		{
			_fill.GetComponent<Button>().onClick.AddListener(
					() =>
					{
						onPreShowTooltip?.Invoke();
						var settings = new Tooltip.Settings(
								_tooltipObject == null
										? _fill.gameObject
										: _tooltipObject,
								_tooltipState);
						if (!string.IsNullOrEmpty(preTimerInjection))
						{
							settings.preTimerInjection = preTimerInjection;
						}

						// Uses the remaining time from the latest tick, truncated to whole
						// seconds. It is zero if no tick has run yet.
						settings.duration = (int)_value.TotalSeconds;

						settings.possibleMultiLanguagesDescription =
								_tooltipPossibleMultiLanguagesDescription;
						_toolTip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(
										_tooltipObject == null
												? _fill.transform
												: _tooltipObject.transform);

						_toolTip.show(settings);
					});
		}

		_fill.GetComponent<Button>().onClick.AddListener(() =>
		{
			OnPointerClick?.Invoke(null);
		});
	}

	public void showTooltip()
	{
		_fill.GetComponent<Button>().onClick.Invoke();
	}

	public void showBack(Color color)
	{
		_back.color = color;
		_back.gameObject.SetActive(true);
	}

	public void showDuration(int duration)
	{
		_text.text = TimeFormatter.formatTimeShort(duration, false);
		// A static duration shows _timerMax, or _timerMin when reversed.
		_fill.fillAmount = _timerRevert ? _timerMin : _timerMax;
		gameObject.SetActive(true);
	}

	public void showRemaining(long remaining, long duration, Action<TimeSpan> onUpdate = null)
	{
		var timer = GUITimerSettings.fromDuration(_text, remaining);
		timer.apply(value =>
				{
					_value = value;
					// For example, 30 s remaining of 120 gives 0.25, shown as 0.25, or as 0.75
					// when reversed.
					float fill = Mathf.Clamp(((float)value.TotalSeconds) / duration, _timerMin, _timerMax);
					_fill.fillAmount = _timerRevert ? 1 - fill : fill;
					onUpdate?.Invoke(value);
					return TimeFormatter.formatTimeShort(value, true);
				}, onComplete);

		_guiTimer.instance.createUpdateTimer(timer);
		gameObject.SetActive(true);
	}

	public void showEnding(long ends, long duration)
	{
		var timer = GUITimerSettings.fromStop(_text, ends);
		timer.apply(value =>
				{
					_value = value;
					float fill = Mathf.Clamp(((float)value.TotalSeconds) / duration, _timerMin, _timerMax);
					_fill.fillAmount = _timerRevert ? 1 - fill : fill;
					return TimeFormatter.formatTimeShortRoundDown(value);
				}, onComplete);

		_guiTimer.instance.createUpdateTimer(timer);
		gameObject.SetActive(true);
	}

	public void showEndingDays(long ends, int durationDays)
	{
		var timer = GUITimerSettings.fromStop(_text, ends);
		timer.apply(value =>
				{
					_value = value;
					// Partial days round up. For example, 1.2 days remaining counts as 2, and with
					// durationDays 7 the fill is 2/7, about 0.29.
					int days = Mathf.CeilToInt((float)value.TotalDays);
					float fill = Mathf.Clamp(((float)days) / durationDays, _timerMin, _timerMax);
					_fill.fillAmount = _timerRevert ? 1 - fill : fill;
					return TimeFormatter.formatTimeShort(value, true);
				}, onComplete);

		_guiTimer.instance.createUpdateTimer(timer);
		gameObject.SetActive(true);
	}

	public void hide()
	{
		// Removal uses the same _text that the show* methods passed to GUITimerSettings.
		_guiTimer.instance.tryRemoveTimer(_text);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs when the GUI timer finishes, so a tooltip showing the old countdown does not stay open.
	/// </summary>
	private void onComplete()
	{
		if (_toolTip != null && _toolTip.isShowed)
		{
			_toolTip.close();
		}
	}
}
}
