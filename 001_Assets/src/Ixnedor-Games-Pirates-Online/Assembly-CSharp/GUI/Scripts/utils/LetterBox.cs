/*
 * Animates two screen bars by setting their heights to _height times a value between 0 and 1.
 * letterboxing drives the value to 1 and unLetterboxing drives it to 0, both through one coroutine
 * on unscaled time. setLetterboxValue stops that coroutine and sets the value at once. appearing
 * turns true when showing starts, turns false only when hiding finishes, and onLetterboxChanged
 * fires only when it flips.
 */
using System;
using System.Collections;
using UnityEngine;

namespace GameGUI
{
	// Кинематографические полосы сверху и снизу экрана (для катсцен и разговоров)
	public class LetterBox : MonoBehaviour
	{
		[SerializeField] private RectTransform _top;
		[SerializeField] private RectTransform _bottom;
		[SerializeField] private GameObject _text;
		[SerializeField] private float _height = 100f;

		public event Action onLetterboxChanged;

		private float _value;
		/// <summary>
		/// Only one animation runs at a time. A new call stops the old one, and the new animation
		/// starts from the current _value, not from the old target.
		/// </summary>
		private Coroutine _coroutine;

		// полосы выезжают или стоят на экране
		public bool appearing { get; private set; }

		public float value { get { return _value; } }

		public void letterboxing(float time, bool showText, Action onComplete)
		{
			if (_text != null)
				_text.SetActive(showText);

			setAppearing(true);
			animateTo(1f, time, onComplete);
		}

		public void unLetterboxing(float time, Action onComplete)
		{
			if (_text != null)
				_text.SetActive(false);

			// If another call interrupts this animation, this callback never runs, so appearing
			// stays true and onComplete is not called.
			animateTo(0f, time, () =>
			{
				setAppearing(false);
				if (onComplete != null)
					onComplete();
			});
		}

		public void setLetterboxValue(float value)
		{
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
				_coroutine = null;
			}

			apply(value);
			setAppearing(value > 0f);
		}

		private void setAppearing(bool value)
		{
			if (appearing == value)
				return;

			appearing = value;
			if (onLetterboxChanged != null)
				onLetterboxChanged();
		}

		private void animateTo(float target, float time, Action onComplete)
		{
			if (_coroutine != null)
				StopCoroutine(_coroutine);

			// StartCoroutine cannot start on an inactive object, so the object is turned on first.
			gameObject.SetActive(true);
			_coroutine = StartCoroutine(animate(_value, target, time, onComplete));
		}

		private IEnumerator animate(float from, float to, float time, Action onComplete)
		{
			float elapsed = 0f;
			while (elapsed < time)
			{
				// Unscaled time keeps the bars moving while Time.timeScale is 0. With time 0 the
				// loop is skipped and apply(to) sets the target at once.
				elapsed += Time.unscaledDeltaTime;
				apply(Mathf.Lerp(from, to, elapsed / time));
				yield return null;
			}

			apply(to);
			_coroutine = null;

			if (onComplete != null)
				onComplete();
		}

		private void apply(float value)
		{
			_value = Mathf.Clamp01(value);
			float offset = _height * _value;

			if (_top != null)
				_top.sizeDelta = new Vector2(_top.sizeDelta.x, offset);
			if (_bottom != null)
				_bottom.sizeDelta = new Vector2(_bottom.sizeDelta.x, offset);
		}
	}
}
