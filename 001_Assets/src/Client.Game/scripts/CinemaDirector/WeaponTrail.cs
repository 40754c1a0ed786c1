using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// След оружия: точки, которые проходит оружие, живут time секунд;
/// StartTrail плавно доводит длину следа до заданной, ClearTrail убирает след.
/// Катсцена (Trail) сама шагает следом: Itterate добавляет точки, UpdateTrail старит их.
/// </summary>
public class WeaponTrail : MonoBehaviour
{
	private class Point
	{
		public float timeCreated;
		public Vector3 position;
	}

	public float time = 0f;
	public float minDistance = 0.1f;

	private float _desiredTime;
	private float _timeTransitionSpeed = 1f;
	private float _now;
	private readonly List<Point> _points = new List<Point>();

	public void StartTrail(float timeToTweenTo, float fadeInTime)
	{
		_desiredTime = timeToTweenTo;
		if (time != _desiredTime)
		{
			_timeTransitionSpeed = fadeInTime > 0f ? Mathf.Abs(_desiredTime - time) / fadeInTime : float.MaxValue;
		}
		if (time <= 0f)
		{
			time = 0.01f;
		}
	}

	public void ClearTrail()
	{
		_desiredTime = 0f;
		time = 0f;
		_points.Clear();
	}

	public void Itterate(float itterateTime)
	{
		_now = itterateTime;
		Vector3 position = transform.position;

		if (_points.Count == 0 || (_points[_points.Count - 1].position - position).sqrMagnitude > minDistance * minDistance)
		{
			_points.Add(new Point() { timeCreated = _now, position = position });
		}
	}

	public void UpdateTrail(float currentTime, float deltaTime)
	{
		_now = currentTime;

		if (time != _desiredTime)
		{
			float step = _timeTransitionSpeed == float.MaxValue ? float.MaxValue : _timeTransitionSpeed * deltaTime;
			time = Mathf.Abs(_desiredTime - time) <= step ? _desiredTime : time + Mathf.Sign(_desiredTime - time) * step;
		}

		_points.RemoveAll(point => _now - point.timeCreated > time);
	}
}
