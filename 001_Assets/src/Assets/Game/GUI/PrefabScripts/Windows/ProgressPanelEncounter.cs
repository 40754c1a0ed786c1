/*
 * Shows a fill bar with "current/max" text, either set at once or animated from a previous value
 * over _animationTime. load creates the widget under a parent only when the reference is still
 * null. Each show first stops any running animation so two coroutines never drive the bar at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Widgets
{
	/// <summary>
	/// Прогресс энкаунтера (пройдено боёв из всех): в окне энкаунтера и в итогах боя, где полоса дорастает от прежнего значения до нового.
	/// </summary>
	public class ProgressPanelEncounter : MonoBehaviour
	{
		private const string ValueFormat = "{0}/{1}";

		[SerializeField]
		private Image _fill;
		[SerializeField]
		private Text _valueText;
		[SerializeField]
		private float _animationTime = 0.5f;

		public static void load(Transform parent, ref ProgressPanelEncounter panel)
		{
			if (panel == null)
			{
				panel = TheGame.ioc.getClass<IGUILoader>().loadWidget<ProgressPanelEncounter>(parent);
			}
		}

		public void show(int max, int current)
		{
			StopAllCoroutines();
			setValue(current, max);
		}

		public void show(int max, int previous, int current)
		{
			StopAllCoroutines();
			setValue(previous, max);
			// A coroutine cannot run on an inactive object, and equal values need no animation, so
			// those cases jump straight to current.
			if (gameObject.activeInHierarchy && previous != current)
			{
				StartCoroutine(animate(max, previous, current));
			}
			else
			{
				setValue(current, max);
			}
		}

		private IEnumerator animate(int max, int previous, int current)
		{
			float time = 0f;
			while (time < _animationTime)
			{
				time += Time.deltaTime;
				// For example, max 10, previous 2, current 5 and time 0.25 of 0.5 give value 3.5
				// and fill 0.35. The text keeps showing the previous value until the end.
				float value = Mathf.Lerp(previous, current, time / _animationTime);
				_fill.fillAmount = max > 0 ? value / max : 0f;
				yield return null;
			}
			// The final call sets the text to current and the fill to the exact end value.
			setValue(current, max);
		}

		private void setValue(int current, int max)
		{
			// A max of 0 or below shows an empty bar instead of dividing by zero.
			_fill.fillAmount = max > 0 ? (float)current / max : 0f;
			_valueText.text = string.Format(ValueFormat, current, max);
		}
	}
}
