/*
 * Detects a quick single-pointer swipe on mouse button 0 and reports its direction through
 * onSwipe. On press, Update records the time and position and clears four buckets. While the
 * button is held, it adds the positive and negative x/y offsets from _oldPosition into those
 * buckets. On release, it drops gestures under 50 px or over 400 ms, divides each bucket by the
 * largest, and fires only if every other bucket stays at or below 0.2.
 */
using System;
using UnityEngine;

namespace GameGUI.Other
{
public class Swipe : MonoBehaviour
{
	public enum SwipeDirection
	{
		Up,
		Down,
		Left,
		Right
	}

	private const float MinimumDistance = 50;
	private const float Fault = 0.2f;
	private const float MaximumDurationMs = 400;

	public event Action<SwipeDirection> onSwipe;

	private DateTime? _startTime;
	private Vector3 _fingerStartPos = Vector2.zero;
	/// <summary>
	/// Indexed like SwipeDirection (0 up, 1 down, 2 left, 3 right); the final cast depends on this
	/// order.
	/// </summary>
	private readonly float[] _delta = new float[4];
	private Vector3? _oldPosition = Vector3.zero;

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			_startTime = DateTime.Now;
			_fingerStartPos = Input.mousePosition;
			_oldPosition = _fingerStartPos;

			for (int i = 0; i < _delta.Length; i++)
			{
				_delta[i] = 0;
			}
		}

		if (Input.GetMouseButton(0))
		{
			Vector3 newMovement = Input.mousePosition - _oldPosition.Value;

			if (newMovement.x > 0)
				_delta[3] += newMovement.x;
			else
				_delta[2] += Math.Abs(newMovement.x);

			if (newMovement.y > 0)
				_delta[0] += newMovement.y;
			else
				_delta[1] += Math.Abs(newMovement.y);
		}

		if (Input.GetMouseButtonUp(0) && _startTime.HasValue)
		{
			if ((Input.mousePosition - _fingerStartPos).magnitude < MinimumDistance)
			{
				return;
			}

			if ((DateTime.Now - _startTime.Value).TotalMilliseconds > MaximumDurationMs)
			{
				return;
			}

			float max = Mathf.Max(_delta);
			for (int i = 0; i < _delta.Length; i++)
			{
				_delta[i] = _delta[i] / max;
			}

			// After normalising, the largest bucket is exactly 1. For example, [10, 0, 0, 120]
			// becomes [0.08, 0, 0, 1], giving index 3, Right.
			int dominantIndex = Array.IndexOf(_delta, 1);
			for (int i = 0; i < _delta.Length; i++)
			{
				if (i == dominantIndex)
				{
					continue;
				}
				
				if (_delta[i] > Fault)
				{
					return;
				}
			}

			onSwipe?.Invoke((SwipeDirection)dominantIndex);
			_startTime = null;
		}
	}
}
}
