/*
 * Displays one numeric hero stat, as a whole number or a percentage, with an optional fill bar, a
 * signed difference label and a short count-up animation. init must run first, because it stores
 * the colors that hideCompare and stopAnimation restore. _current holds the last shown value:
 * showCompare subtracts it and stopAnimation shows it again. Comparison and change display share
 * the one compare label, so each overwrites the other's text and color.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.HeroInfo
{
	// Параметр героя (вес, урон, здоровье, крит, инициатива): значение, полоса между min и max,
	// разница при сравнении и при изменении; по нажатию - подсказка о параметре
	public class HeroStat : MonoBehaviour
	{
		private const float ChangeSeconds = 0.5f;

		[SerializeField] private Image _icon;
		[SerializeField] private Text _value;
		[SerializeField] private Text _compare;
		[SerializeField] private Image _bar;
		[SerializeField] private Button _button;

		private Color _valueColor;
		private Color _compareColor;
		private bool _percent;
		private float _current;
		private string _statName;
		private Coroutine _change;

		public Text value { get { return _value; } }

		public void init(Color valueColor, Color compareColor, Color iconColor, Sprite icon, bool percent = false)
		{
			_valueColor = valueColor;
			_compareColor = compareColor;
			_percent = percent;

			_value.color = valueColor;
			_compare.color = compareColor;
			_icon.color = iconColor;
			_icon.sprite = icon;
			_icon.gameObject.SetActive(icon != null);
		}

		public void showStat(float stat)
		{
			_current = stat;
			_value.text = format(stat);
			_bar.gameObject.SetActive(false);
		}

		// значение и заполнение полосы между min и max
		public void showStat(float stat, float min, float max)
		{
			_current = stat;
			_value.text = format(stat);
			_bar.gameObject.SetActive(true);
			// The fill is the stat's position between min and max, clamped to 0..1: stat 75, min
			// 50, max 150 gives 0.25. An empty or inverted range shows a full bar.
			_bar.fillAmount = max > min ? Mathf.Clamp01((stat - min) / (max - min)) : 1f;
		}

		// разница с другим героем
		public void showCompare(float compare)
		{
			float diff = compare - _current;
			// The label hides when the difference is near zero. Otherwise its sign and color show
			// whether the other hero is higher: current 120 against compare 100 shows -20 in the
			// warning color.
			_compare.gameObject.SetActive(!Mathf.Approximately(diff, 0f));
			_compare.text = diff > 0 ? "+" + format(diff) : "-" + format(-diff);
			_compare.color = diff > 0 ? GUIConstant.ColorAction : GUIConstant.ColorWarning;
		}

		public void hideCompare()
		{
			_compare.gameObject.SetActive(false);
			_compare.color = _compareColor;
		}

		// изменение значения (улучшение героя, снаряжение): прибавка и счёт от before до after
		public void showChange(float before, float after)
		{
			// Any running count is stopped first so that two coroutines never write the value
			// text.
			stopAnimation();
			float diff = after - before;
			_compare.gameObject.SetActive(!Mathf.Approximately(diff, 0f));
			_compare.text = diff >= 0 ? "+" + format(diff) : "-" + format(-diff);
			_compare.color = _compareColor;
			_current = after;
			// A coroutine cannot start on an inactive object, so the final value is shown at once
			// instead.
			if (gameObject.activeInHierarchy)
			{
				_change = StartCoroutine(change(before, after));
			}
			else
			{
				_value.text = format(after);
			}
		}

		public void stopAnimation()
		{
			if (_change != null)
			{
				StopCoroutine(_change);
				_change = null;
			}
			_value.color = _valueColor;
			_value.text = format(_current);
		}

		public void attachPopup(string statName)
		{
			_statName = statName;
			_button.onClick.RemoveAllListeners();
			_button.onClick.AddListener(showTooltip);
		}

		private void showTooltip()
		{
			Tooltip.show(new Tooltip.Settings(Tooltip.Type.reward_stat, _statName, gameObject), transform);
		}

		private IEnumerator change(float from, float to)
		{
			float time = 0f;
			_value.color = _compareColor;
			// Mathf.Lerp clamps its factor, so the last frame shows the target even if time passes
			// ChangeSeconds. The lines after the loop restore the color and clear the handle,
			// which marks the animation as finished.
			while (time < ChangeSeconds)
			{
				time += Time.deltaTime;
				_value.text = format(Mathf.Lerp(from, to, time / ChangeSeconds));
				yield return null;
			}
			_value.color = _valueColor;
			_value.text = format(to);
			_change = null;
		}

		private string format(float stat)
		{
			if (_percent)
			{
				// Percent stats are fractions, so 0.25 shows as 25%.
				return Mathf.RoundToInt(stat * 100f) + "%";
			}
			return GUIUtils.formatNumber(Mathf.RoundToInt(stat));
		}
	}
}
