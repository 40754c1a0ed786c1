/*
 * Moves a fill image toward a clamped rage value over a fixed time and updates the description
 * text. A new value stops any running animation and continues from the amount currently shown.
 * Every finished update plays a particle when rage is full and raises onAnimateComplete.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	/// <summary>
	/// Полоса ярости игрока на экране боя: плавно заполняется до нового значения, при полной ярости включает эффект.
	/// </summary>
	public class RageBar : MonoBehaviour
	{
		public event Action<RageBar> onAnimateComplete;

		public float maxValue = 100f;
		public bool showParticle = true;

		[SerializeField]
		private Image _fill;
		[SerializeField]
		private TextMeshProUGUI _description;
		[SerializeField]
		private ParticleSystem _fullParticle;
		[SerializeField]
		private float _animationTime = 0.5f;

		private float _shownValue;
		private Coroutine _animation;

		public float value { get; private set; }

		public void setRageValue(float rageValue, string rageDescription)
		{
			// With maxValue 100, an input of 130 is stored as 100 and -5 as 0.
			value = Mathf.Clamp(rageValue, 0f, maxValue);
			_description.text = rageDescription;

			if (_animation != null)
			{
				StopCoroutine(_animation);
			}
			// Coroutines cannot run on an inactive object, so the bar jumps straight to the value
			// and still completes.
			if (gameObject.activeInHierarchy)
			{
				_animation = StartCoroutine(animate());
			}
			else
			{
				setShown(value);
				animateComplete();
			}
		}

		private IEnumerator animate()
		{
			float from = _shownValue;
			float time = 0f;
			while (time < _animationTime)
			{
				time += Time.deltaTime;
				// Lerp clamps its factor, so a last frame that overshoots the time does not pass
				// the target.
				setShown(Mathf.Lerp(from, value, time / _animationTime));
				yield return null;
			}
			setShown(value);
			_animation = null;
			animateComplete();
		}

		private void setShown(float shownValue)
		{
			_shownValue = shownValue;
			// A shown value of 50 with maxValue 100 gives a fill of 0.5.
			_fill.fillAmount = _shownValue / maxValue;
		}

		private void animateComplete()
		{
			if (showParticle && value >= maxValue)
			{
				_fullParticle.Play();
			}
			if (onAnimateComplete != null)
			{
				onAnimateComplete(this);
			}
		}
	}
}
