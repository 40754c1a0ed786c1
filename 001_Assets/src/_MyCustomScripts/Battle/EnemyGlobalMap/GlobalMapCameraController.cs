/*
 * Places a camera along a path of control points using three values from 0 to 1.
 * HorizontalPosition picks a point along the path, VerticalPosition pushes the pivot forward and
 * sets the pitch, and DistanceFromPivot sets how far the camera sits behind the pitch helper. Drag
 * and pinch events from GlobalMapInputHandler change these values, and each frame Update eases the
 * pivot, pitch and distance toward them by Smoothness. DurationZoom seconds after a pinch, the
 * distance eases back to DefaultDistanceFromPivot along the ZoomIn or ZoomOut curve.
 */
using System;
using UnityEngine;
using Game.Cameras;
using Data;

[ExecuteInEditMode]
public class GlobalMapCameraController : MonoBehaviour, IPlayerCamera
{
	public Camera MainCamera;
	[Range(0.0f, 1.0f)]
	public float DefaultDistanceFromPivot = 0.5f;
	public float DurationZoom = 1f;
	public AnimationCurve ZoomIn = new AnimationCurve();
	public AnimationCurve ZoomOut = new AnimationCurve();

	[Range(0.0f, 1.0f)]
    public float HorizontalPosition;

	[Range(0.0f, 1.0f)]
	public float VerticalPosition;

	[Range(0.0f, 1.0f)]
	public float DistanceFromPivot;

	public Vector3 InputSensitivity;
	public float Smoothness;

	public Transform PivotPoint;
	public Transform PitchRotationHelper;
	public Vector2 PitchRotationRange;
	public float ForwardMovementRange;
	public Vector2 DistanceRange;

	public Transform[] ControlPoints;
	public GlobalMapInputHandler InputHandler; 

	/// <summary>
	/// setPosition sets this for one Update, which then uses a Smoothness of 1 so the camera snaps
	/// into place instead of easing.
	/// </summary>
	private bool _isSettingPosition;

	/// <summary>
	/// Sum of the lengths of the segments between consecutive control points. Start stops adding at
	/// the first null point.
	/// </summary>
	private float _totalLenght;
	/// <summary>
	/// Seconds since the last pinch, or -1 while the distance eases back to the default.
	/// </summary>
	private float _timerZoom;
	private float _smoothnessSave;
	private float _timerZoomTransition;
	private float _zoomValue;

	private void OnEnable()
	{
		if (InputHandler != null)
		{
			InputHandler.Drag += OnDrag;
			InputHandler.BeginDrag += OnBeginDrag;
			InputHandler.Pinch += OnPinch;
		}
	}

	private void OnDisable()
	{
		if (InputHandler != null)
		{
			InputHandler.Drag -= OnDrag;
			InputHandler.BeginDrag -= OnBeginDrag;
			InputHandler.Pinch -= OnPinch;
		}
	}

	private void Start()
	{
		for (int i = 0; i < ControlPoints.Length - 1; i++)
		{
			Transform t = ControlPoints[i];
			if (t == null)
			{
				return;
			}
			
			Transform nextT = ControlPoints[i + 1];
			if (nextT == null)
			{
				return;
			}
			
			_totalLenght += Vector3.Distance(t.position, nextT.position);
		}
	}

	private void Update()
	{
		if (MainCamera == null || PivotPoint == null || PitchRotationHelper == null)
		{
			return;
		}
		
		if (_isSettingPosition)
		{
			_smoothnessSave = Smoothness;
			Smoothness = 1f;
		}
		
		// Finds the point at the target length by walking the segments. With segments of 4 and 6
		// (total 10) and HorizontalPosition 0.7, the target is 7. It passes the first segment and
		// lands at (7-4)/6 = 0.5 along the second, where the position is lerped and the rotation
		// slerped.
		float targetLenght = _totalLenght * HorizontalPosition;
		
		float tmpLenght = 0f;
		Transform curT = ControlPoints[0];
		
		Vector3 postionPoint = PivotPoint.transform.position;
		Quaternion rotationPoint = PivotPoint.transform.rotation;

		for (int i = 1; i < ControlPoints.Length; i++)
		{
			Transform nextT = ControlPoints[i];
			float length = Vector3.Distance(curT.position, nextT.position);
			
			if (tmpLenght + length >= targetLenght)
			{
				float val = (targetLenght - tmpLenght) / length;
				postionPoint = Vector3.Lerp(curT.position, nextT.position, val);
				rotationPoint = Quaternion.Slerp(curT.rotation, nextT.rotation, val);
				break;
			}
			
			tmpLenght += length;
			curT = nextT;
		}
		
		PivotPoint.rotation = Quaternion.Slerp(PivotPoint.rotation, rotationPoint, Smoothness);
		
		// VerticalPosition moves the target forward along the pivot's facing, by up to
		// ForwardMovementRange.
		postionPoint += PivotPoint.forward * ForwardMovementRange * VerticalPosition;
		PivotPoint.position = Vector3.Lerp(PivotPoint.position, postionPoint, Smoothness);
		
		float pitchRot = Mathf.Lerp(PitchRotationRange.x, PitchRotationRange.y, VerticalPosition);
		
		// The world rotation is stored, the local pitch set, and the world rotation then slerped
		// from the stored value, so the pitch change is eased rather than applied at once.
		Quaternion currentHelperRotation = PitchRotationHelper.rotation;
		PitchRotationHelper.localRotation = Quaternion.Euler(pitchRot, 0, 0);
		PitchRotationHelper.rotation = Quaternion.Slerp(currentHelperRotation, PitchRotationHelper.rotation, Smoothness);
		
		float distanceCurrent = Vector3.Distance(PitchRotationHelper.position, MainCamera.transform.position);
		
		// targetDistance is read before the zoom block below changes DistanceFromPivot, so that
		// change takes effect on the next frame.
		float targetDistance = Mathf.Lerp(DistanceRange.x, DistanceRange.y, DistanceFromPivot);
		
		float distanceTarget = Mathf.Lerp(distanceCurrent, targetDistance, Smoothness);

		// Counts up after a pinch. When it reaches DurationZoom, the current distance is saved and
		// the timer set to -1, after which the else branch eases from the saved value toward the
		// default. The field starts at 0, so this also happens DurationZoom seconds after the
		// controller starts.
		if (_timerZoom >= 0)
		{
			_timerZoom += Time.deltaTime;
		}
		else
		{
			_timerZoomTransition += Time.deltaTime;
			if (_zoomValue > DefaultDistanceFromPivot)
			{
				DistanceFromPivot = Mathf.Lerp(_zoomValue, DefaultDistanceFromPivot, ZoomIn.Evaluate(_timerZoomTransition));
			}
			else
			{
				DistanceFromPivot = Mathf.Lerp(_zoomValue, DefaultDistanceFromPivot, ZoomOut.Evaluate(_timerZoomTransition));
			}
		}

		if (_timerZoom >= DurationZoom)
		{
			_timerZoomTransition = 0;
			_zoomValue = DistanceFromPivot;
			_timerZoom = -1;
		}
		
		// The camera sits distanceTarget behind the pitch helper along its forward axis and copies
		// its rotation.
		MainCamera.transform.position = PitchRotationHelper.position - PitchRotationHelper.forward * distanceTarget;
		MainCamera.transform.rotation = PitchRotationHelper.rotation;
		
		if (_isSettingPosition)
		{
			Smoothness = _smoothnessSave;
			_isSettingPosition = false;
		}
	}

	private void OnDrawGizmos()
	{
		if (ControlPoints == null || ControlPoints.Length < 1 || PivotPoint == null || MainCamera == null)
		{
			return;
		}

		for (int i = 0; i < ControlPoints.Length - 1; i++)
		{
			Transform t = ControlPoints[i];
			if (t == null)
			{
				continue;
			}

			Transform nextT = ControlPoints[i + 1];
			if (nextT == null)
			{
				continue;
			}

			Gizmos.DrawLine(t.position, nextT.position);
		}

		Gizmos.DrawCube(PivotPoint.position, Vector3.one);
		Gizmos.DrawLine(MainCamera.transform.position, PivotPoint.position);
	}

	private void OnDrag(UnityEngine.EventSystems.PointerEventData obj)
	{
		// Drag offsets are scaled by screen dpi, sensitivity and frame time, subtracted, then
		// clamped to the range 0 to 1, so dragging right lowers HorizontalPosition.
		HorizontalPosition -= (obj.delta.x * Screen.dpi) * InputSensitivity.x * Time.deltaTime;
		HorizontalPosition = Mathf.Clamp01(HorizontalPosition);

		VerticalPosition -= (obj.delta.y * Screen.dpi) * InputSensitivity.y * Time.deltaTime;
		VerticalPosition = Mathf.Clamp01(VerticalPosition);
	}

	private void OnBeginDrag(UnityEngine.EventSystems.PointerEventData obj)
	{
		
	}

	private void OnPinch(GlobalMapInputHandler.PinchEventData obj)
	{
		// A pinch that spreads the touches gives a positive delta and lowers DistanceFromPivot.
		// Resetting the timer restarts the hold before the distance eases back.
		DistanceFromPivot -= obj.DistanceDelta * InputSensitivity.z * Time.deltaTime;
		DistanceFromPivot = Mathf.Clamp01(DistanceFromPivot);
		_timerZoom = 0;
	}

    #region IPlayerCamera

    public void animateChangePosition(Position4D newPosition, float time=1f, Action onAnimateComplete=null, TargetScreenPosition anchor = TargetScreenPosition.Center)
	{
	}

    /// <summary>
    /// Only x and y are used, and the next Update applies them without smoothing. getPosition
    /// likewise returns zero for the other two components.
    /// </summary>
    public void setPosition(Position4D position)
    {
		_isSettingPosition = true;
		HorizontalPosition = position.x;
		VerticalPosition = position.y;
    }

	public Position4D getPosition()
	{
		return new Position4D(HorizontalPosition, VerticalPosition, 0, 0);
	}

    public void clearChangedPosition()
    {
    }

    #endregion
}
