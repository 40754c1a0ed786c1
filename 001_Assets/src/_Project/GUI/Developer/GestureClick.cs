/*
 * A timing gesture: a pointer sweeps across the gesture rect, and each mouse press records the
 * pointer's position as a fraction of the width. Each tap is scored against its successZones entry
 * (fractions 0..1) by getSuccessMod. The scores are averaged and passed to gestureComplete once
 * every zone has a tap or the time runs out. Start loads the zone settings from battle parameters,
 * then lays out the zone and background rects to match. Under the manager's tutorial lock, the
 * pointer halts at the first perfect zone's centre and only a score of at least 0.9 ends the
 * gesture.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.Battle;
using Platform;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Game.Battle
{
	[ExecuteInEditMode]
	public class GestureClick : Gesture
	{
		/// <summary>
		/// One entry per required tap. A bound of -1 disables the branches of getSuccessMod that
		/// test it.
		/// </summary>
		public SuccessZones[] successZones;
		/// <summary>
		/// Indexed in parallel with successZones by setupZones; entry 0 also serves the tutorial
		/// clamp.
		/// </summary>
		public ZoneRects[] zonesRects;

		public BackgroundRects backgroundRects;

		public RectTransform pointer;

		/// <summary>
		/// Exponent on the elapsed fraction of time; values below 1 act as 1, which gives linear
		/// motion.
		/// </summary>
		public int accelerationPow;
		private bool _accelerationPowChanged;

		protected List<float> _tapTime = new List<float>();
		protected List<GameObject> _additionalPointers = new List<GameObject>();

		private GestureManagerView __gestureManager;
		protected GestureManagerView _gestureManager
		{
			get
			{
				if (__gestureManager == null)
				{
					// The scene search runs only until a manager is found, and the result is
					// cached.
					__gestureManager = Platform.SceneUtils.objectOfType<GestureManagerView>();
				}
				return __gestureManager;
			}
		}
		private void Start()
		{
			// Settings key depends on zone count: more than one zone uses "multiClick".
			updateSettings(successZones.Length > 1 ? "multiClick" : "click");

			setupZones();
		}

		public override void startGesture()
		{
			base.startGesture();
			// A fresh list discards taps left from a previous run.
			_tapTime = new List<float>();

			Clear();

			applyGestureView();
		}

		public override void Clear()
		{
			for (var i = _additionalPointers.Count - 1; i >= 0; i--)
			{
				Destroy(_additionalPointers[i]);
			}
			_additionalPointers.Clear();

			base.Clear();
		}

		protected virtual float getCurrentTapTime()
		{
			// Example: pointer at x 150 on a rect 300 wide gives 0.5.
			return pointer.anchoredPosition.x / gestureRectTransform.rect.width;
		}

		protected override void updateSettings(string gestureType)
		{
			var data = TheGame.ioc.getClass<IBattleParameters>(false).parameters;
			if (!data.gestures.ContainsKey(gestureType))
			{
				// Without a matching key the inspector values stay, and base.updateSettings is
				// skipped.
				return;
			}

			var settings = data.gestures[gestureType];
			// A null accelerationPow or an empty zone list keeps the current value.
			if (settings.accelerationPow != null)
			{
				accelerationPow = settings.accelerationPow.Value;
			}

			if (settings.successZones.Count > 0)
			{
				successZones = settings.successZones.ToArray();
			}
			base.updateSettings(gestureType);
		}

		protected override void Update()
		{
			if (!_isActive) return;

			base.Update();

			if (Input.GetMouseButtonDown(0))
			{
				// Once every zone has a tap, later presses replace the last one. This matters
				// under the tutorial lock, where a low score keeps the gesture running.
				if (_tapTime.Count < successZones.Length)
				{
					_tapTime.Add(getCurrentTapTime());
				}
				else
				{
					_tapTime[_tapTime.Count - 1] = getCurrentTapTime();
				}
			}

			// Under the lock a score below 0.9 does not end the gesture, even after the time runs
			// out.
			if (_tapTime.Count == successZones.Length || currentTime > _gestureStartTime + _gestureTime)
			{
				float mods = getSuccessMods();
				if (!_gestureManager.tutorialLockGestureFail || (_gestureManager.tutorialLockGestureFail && mods >= 0.9f))
				{
					gestureComplete(mods);
					_isActive = false;
					return;
				}
			}

			applyGestureView();
		}

		/// <summary>
		/// Применение всяких визуальных эффектов после изменения состояния жеста.
		/// </summary>
		protected virtual void applyGestureView()
		{
			var pos = pointer.anchoredPosition;
			// x = (elapsed/duration)^max(pow,1) * width. With pow 2, half the time gone and width
			// 400, x is 100. A zero duration keeps the pointer at 0.
			pos.x = (_gestureTime > 0 ? Mathf.Pow(timeSinceGestureStart/_gestureTime, Mathf.Max(accelerationPow, 1)) : 0)*gestureRectTransform.rect.width;
			if (_gestureManager.tutorialLockGestureFail)
			{
				// Centre of the first perfect rect; for x 200 and width 40 it is 220.
				var minX = (zonesRects[0].perfectRect.anchoredPosition.x + (zonesRects[0].perfectRect.anchoredPosition.x + zonesRects[0].perfectRect.sizeDelta.x)) / 2f;
				pos.x = Mathf.Min(pos.x, minX);
				// The animator is frozen only once, when the pointer first reaches the centre.
				if (pos.x == minX && !_gestureIsPaused)
				{
					_animator.enabled = false;
					_gestureIsPaused = true;
				}
			}
			pointer.anchoredPosition = pos;
		}

		protected virtual float getSavedTapTime(int i)
		{
			return _tapTime[i];
		}

		protected float getSuccessMod(int i, float tapTime)
		{
			// Piecewise score. Example: good 0.2..0.8, perfect 0.4..0.6. Tap 0.05 gives 0, 0.15
			// gives 0.375, 0.3 gives 0.7, 0.5 gives 1, 0.55 gives 0.95, 0.7 gives 0.7, 0.85 gives
			// 0.375 and 0.95 gives 0. Taps outside 0..1 score 0.
			if (successZones[i].goodStart != -1 && 0 <= tapTime && tapTime < successZones[i].goodStart/2)
			{
				return 0;
			}
			if (successZones[i].goodStart != -1 && 0 <= tapTime && tapTime < successZones[i].goodStart)
			{
				return 0.5f/successZones[i].goodStart*tapTime;
			}
			if (successZones[i].goodStart != -1 && successZones[i].goodStart <= tapTime && tapTime < successZones[i].perfectStart)
			{
				return 0.4f*(tapTime - successZones[i].goodStart)/(successZones[i].perfectStart - successZones[i].goodStart) + 0.5f;
			}
			if (successZones[i].perfectStart != -1 && successZones[i].perfectStart <= tapTime && tapTime < successZones[i].perfectEnd)
			{
				return -0.2f*Mathf.Abs(tapTime - 0.5f*(successZones[i].perfectStart + successZones[i].perfectEnd))/(successZones[i].perfectEnd - successZones[i].perfectStart) + 1;
			}
			if (successZones[i].perfectEnd != -1 && successZones[i].perfectEnd <= tapTime && tapTime < successZones[i].goodEnd)
			{
				return 0.4f*(tapTime - successZones[i].goodEnd)/(successZones[i].perfectEnd - successZones[i].goodEnd) + 0.5f;
			}
			if (successZones[i].goodEnd != -1 && tapTime >= successZones[i].goodEnd + (1 - successZones[i].goodEnd)/2 && tapTime <= 1)
			{
				return 0;
			}
			if (successZones[i].goodEnd != -1 && successZones[i].goodEnd <= tapTime && tapTime <= 1)
			{
				return 0.5f*(1 - tapTime)/(1 - successZones[i].goodEnd);
			}
			return 0;
		}

		/// <summary>
		/// Подсчитать итоговый результат по нескольким кликам.
		/// </summary>
		protected float getSuccessMods()
		{
			// A zone with no tap scores 0 but still counts in the average, so two zones with one
			// tap of 0.8 give 0.4.
			var results = new float[successZones.Length];
			for (var i = 0; i < successZones.Length; i++)
			{
				if (i >= _tapTime.Count)
				{
					results[i] = 0;
					continue;
				}

				var t = getSavedTapTime(i);
				results[i] = getSuccessMod(i, t);
			}

			float mul = 0;
			for(int i = 0; i < results.Length; i++)
				mul += results[i];

			// No zones yields 0 instead of dividing by zero.
			return results.Length == 0 ? 0 :  mul/results.Length;
		}

		[ContextMenu("Setup Zones")]
		protected virtual void setupZones()
		{
			var width = gestureRectTransform.rect.width;

			// These track the leftmost zone start and the rightmost zone end. The left background
			// fills up to the start, the right one from the end, and the middle spans the gap
			// between them.
			var minBackPos = width;
			var maxBackPos = 0f;

			for (var i = 0; i < successZones.Length; i++)
			{
				if (zonesRects[i].goodRect != null)
				{
					setupZone(zonesRects[i].goodRect, successZones[i].goodStart, successZones[i].goodEnd, ref minBackPos, ref maxBackPos);
				}

				if (zonesRects[i].perfectRect != null)
				{
					setupZone(zonesRects[i].perfectRect, successZones[i].perfectStart, successZones[i].perfectEnd, ref minBackPos, ref maxBackPos);
				}
			}

			var leftBgSize = backgroundRects.leftRect.sizeDelta;
			leftBgSize.x = minBackPos;
			backgroundRects.leftRect.sizeDelta = leftBgSize;

			var rightBgSize = backgroundRects.rightRect.sizeDelta;
			rightBgSize.x = gestureRectTransform.rect.width - maxBackPos;
			backgroundRects.rightRect.sizeDelta = rightBgSize;

			var middleBgPos = backgroundRects.middleRect.anchoredPosition;
			middleBgPos.x = minBackPos;
			backgroundRects.middleRect.anchoredPosition = middleBgPos;

			var middleBgSize = backgroundRects.middleRect.sizeDelta;
			middleBgSize.x = gestureRectTransform.rect.width - minBackPos - rightBgSize.x;
			backgroundRects.middleRect.sizeDelta = middleBgSize;
		}

		private void setupZone(RectTransform rect, float zoneStart, float zoneEnd, ref float minBackPos, ref float maxBackPos)
		{
			var anchoredPoition = rect.anchoredPosition;
			var sizeDelta = rect.sizeDelta;

			// Zone 0.4..0.6 on a width of 300 gives x 120 and width 60.
			anchoredPoition.x = zoneStart*gestureRectTransform.rect.width;
			sizeDelta.x = zoneEnd*gestureRectTransform.rect.width - anchoredPoition.x;

			rect.anchoredPosition = anchoredPoition;
			rect.sizeDelta = sizeDelta;

			if (rect.anchoredPosition.x < minBackPos)
			{
				minBackPos = rect.anchoredPosition.x;
			}

			if (rect.anchoredPosition.x + rect.sizeDelta.x > maxBackPos)
			{
				maxBackPos = rect.anchoredPosition.x + rect.sizeDelta.x;
			}
		}

		public override void setMeta(GestureChangedMeta meta)
		{
			base.setMeta(meta);

			// accelerationPow changes only when the meta flags it.
			if(meta.accelerationChanged)
			{
				_accelerationPowChanged = true;
				accelerationPow = meta.accelerationPow;
			}
		}
	}
}
