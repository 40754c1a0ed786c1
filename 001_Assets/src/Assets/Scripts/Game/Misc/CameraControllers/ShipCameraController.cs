/*
 * Works like the plane controller but on a vertical plane: drags move the look-at target in y and
 * z, pinches change the field of view, and CameraBounds limits y and z, shifted by this object's
 * position. Every field-of-view change is copied to additionalUICamera through
 * ChangeAdditionalFOV, so the two cameras stay matched. LateUpdate places the camera at world x
 * LocalOffset.x and, when additionalRotation is on, takes its y and z from where the target sits
 * within the bounds, which swings the view as the target moves. restoreFOV raises onRestore after
 * the base work finishes.
 */
using System;
using System.Linq;
using Data;
using Facebook.Unity;
using Game.Cameras;
using UnityEngine;

public class ShipCameraController : CameraController
{
	#region ShipCameraController
	private static ShipCameraController _instance;
	/// <summary>
	/// Caches the first controller found in the scene. Because Unity's != treats a destroyed object
	/// as null, a destroyed instance triggers a fresh lookup.
	/// </summary>
	public static ShipCameraController instance { get { return _instance != null ? _instance : (_instance = Platform.SceneUtils.objectOfType<ShipCameraController>()); } }
	public Action onRestore;
	/// <summary>
	/// Must be assigned, because ChangeAdditionalFOV sets its field of view without checking it.
	/// </summary>
	[SerializeField] private Camera additionalUICamera;
	/// <summary>
	/// Together with the maximum, gives the world y and z range the camera moves through when
	/// additionalRotation is on.
	/// </summary>
	[SerializeField] private Vector3 additionalRotationMin;
	[SerializeField] private Vector3 additionalRotationMax;
	[SerializeField] bool additionalRotation = true;
	private Position4D _fromPosition;
	private Position4D _toPosition;

	/// <summary>
	/// Follows the same order as the plane controller, and also copies each field-of-view change to
	/// the UI camera.
	/// </summary>
	public void LateUpdate()
	{
		if (!isCameraUpdateEnabled)
			return;

		if (Input.touchCount == 0)
		{
			_pinchTouches.Clear();
			RefreshDragType();
		}

		if (_dragType == DragType.None)
		{
			var offset = CalculateOffset();
			if (offset.magnitude > 0 || _velocity.magnitude > 0)
			{
				var targetPosition = LookAtTarget.position;
				for (int axis = 0; axis < 3; axis++)
				{
					if (CurrentMovementType == MovementType.Elastic && offset[axis] != 0)
					{
						float velocity = _velocity[axis];
						targetPosition[axis] = Mathf.SmoothDamp(targetPosition[axis], targetPosition[axis] - offset[axis],
							ref velocity, Elasticity, float.PositiveInfinity, Time.deltaTime);
						_velocity[axis] = velocity;
					}
					else if (Inertia)
					{
						// Velocity is in units per frame, and it snaps to zero below
						// INERTIA_VELOCITY_TRESHOLD so the glide ends.
						_velocity[axis] *= Mathf.Pow(DecelerationRate, Time.deltaTime);
						if (Mathf.Abs(_velocity[axis]) < INERTIA_VELOCITY_TRESHOLD)
							_velocity[axis] = 0;
						targetPosition[axis] += _velocity[axis];
					}
					else
					{
						_velocity[axis] = 0;
					}
				}
				LookAtTarget.position = targetPosition;

				if (_velocity.magnitude > 0 && CurrentMovementType == MovementType.Clamped &&
				    offset.magnitude > 0)
				{
					if (offset.x != 0)
						_velocity.x = 0;
					if (offset.z != 0)
						_velocity.z = 0;
				}
			}
		}

		if (_dragType != DragType.Pinch)
		{
			var fovDelta = 0F;
			if (TargetCamera.fieldOfView < FovMinMaxDefault.x)
				fovDelta = TargetCamera.fieldOfView - FovMinMaxDefault.x;
			if (TargetCamera.fieldOfView > FovMinMaxDefault.y)
				fovDelta = TargetCamera.fieldOfView - FovMinMaxDefault.y;

			if (CurrentMovementType == MovementType.Elastic && fovDelta != 0)
			{
				TargetCamera.fieldOfView = Mathf.SmoothDamp(TargetCamera.fieldOfView,
					TargetCamera.fieldOfView - fovDelta, ref _zoomVelocity, Elasticity, float.PositiveInfinity,
					Time.deltaTime);
				// The copy is repeated after each change so the UI camera never lags the main
				// camera by a frame.
				ChangeAdditionalFOV(TargetCamera.fieldOfView);
			}
		}

		if (CurrentMovementType == MovementType.Clamped)
		{
			var position = LookAtTarget.position;
			// Clamped mode bounds y and z; x is not limited here.
			position.y = Mathf.Clamp(position.y, CameraBounds.min.y + this.transform.position.y, CameraBounds.max.y + this.transform.position.y);
			position.z = Mathf.Clamp(position.z, CameraBounds.min.z + this.transform.position.z, CameraBounds.max.z + this.transform.position.z);
			LookAtTarget.position = position;

			TargetCamera.fieldOfView = Mathf.Clamp(TargetCamera.fieldOfView, FovMinMaxDefault.x, FovMinMaxDefault.y);
			ChangeAdditionalFOV(TargetCamera.fieldOfView);
		}

		var pos = LookAtTarget.TransformPoint(LocalOffset);
		// x is pinned to LocalOffset.x in world space, whatever the target does.
		pos.x = LocalOffset.x;
		if (additionalRotation)
		{
			// The target's local y is compared with the raw bounds. With bounds y of 0 to 10 and a
			// local y of 2.5, t is 0.25, and a min of 4 and max of 8 give a y of 5. InverseLerp
			// clamps t to 0..1, so the camera holds the end values outside the bounds.
			pos.y = Mathf.Lerp(additionalRotationMin.y, additionalRotationMax.y, Mathf.InverseLerp(
				CameraBounds.min.y,
				CameraBounds.max.y,
				LookAtTarget.localPosition.y));

			pos.z = Mathf.Lerp(additionalRotationMin.z, additionalRotationMax.z, Mathf.InverseLerp(
				CameraBounds.min.z,
				CameraBounds.max.z,
				LookAtTarget.localPosition.z));
		}
		TargetCamera.transform.position = pos;
		TargetCamera.transform.LookAt(LookAtTarget);
	}

	protected override void ChangeAdditionalFOV(float field)
	{
		additionalUICamera.fieldOfView = field;
	}

	protected override Vector3 CalculateOffset()
	{
		var offset = new Vector3();
		// Only y and z are measured; offset.x is always zero.
		var factBounds = LookAtTarget.position - this.transform.position;

		if (factBounds.y > CameraBounds.max.y)
			offset.y = factBounds.y - CameraBounds.max.y;
		if (factBounds.y < CameraBounds.min.y)
			offset.y = factBounds.y - CameraBounds.min.y;

		if (factBounds.z > CameraBounds.max.z)
			offset.z = factBounds.z - CameraBounds.max.z;
		if (factBounds.z < CameraBounds.min.z)
			offset.z = factBounds.z - CameraBounds.min.z;

		return offset;
	}

	protected override Vector3 GetPlanePos(Vector2 screenPos)
	{
		screenPos *= _inputScale;
		// The plane's normal is the Plane transform's right axis, so touch points and drags lie in
		// its y-z plane.
		Plane p = new Plane(Plane.right, Plane.position);
		Ray r = TargetCamera.ScreenPointToRay(screenPos);
		p.Raycast(r, out var dist);
		return r.origin + r.direction * dist;
	}

	protected override void RefreshCamera(float zoomDistanceDelta = 0f)
	{
		if (_pinchTouches.Count == 0)
			return;

		var vPos = _anchoredPos;
		if (_dragType == DragType.Pinch || Math.Abs(zoomDistanceDelta) > float.Epsilon)
		{
			// As in the plane controller, the field of view is rebuilt from the pinch start each
			// call. The UI camera is updated after every intermediate value.
			TargetCamera.fieldOfView = _pinchStartFov;
			ChangeAdditionalFOV(TargetCamera.fieldOfView);

			var planePos1 = GetPlanePos(_pinchTouches[0].position);
			var planePos2 = GetPlanePos(_pinchTouches[1].position);

			// Find the middle point - this will become our new anchor point when scaling
			vPos = (planePos1 + planePos2) * .5f;

			float distPos = Vector3.Distance(planePos1, planePos2);
			var fov = (distPos - _pinchStartDist) * ZoomSensitivity;

			TargetCamera.fieldOfView -= fov;
			ChangeAdditionalFOV(TargetCamera.fieldOfView);

			var zoomSize = FovMinMaxDefault.y - FovMinMaxDefault.x;
			// Prevent from zoom out by underscroll
			if (TargetCamera.fieldOfView < FovMinMaxDefault.x)
			{
				TargetCamera.fieldOfView -=
					RubberDelta(TargetCamera.fieldOfView - FovMinMaxDefault.x, zoomSize, Elasticity);
				ChangeAdditionalFOV(TargetCamera.fieldOfView);
			}

			// Prevent form zuum in by overscroll
			if (TargetCamera.fieldOfView > FovMinMaxDefault.y)
			{
				TargetCamera.fieldOfView -=
					RubberDelta(TargetCamera.fieldOfView - FovMinMaxDefault.y, zoomSize, Elasticity);
				ChangeAdditionalFOV(TargetCamera.fieldOfView);
			}
		}
		else if (_dragType == DragType.Drag)
		{
			vPos = GetPlanePos(_pinchTouches[0].position);
		}

		if (_dragType != DragType.None)
		{
			// Shifting by the anchor minus the point under the finger keeps the grabbed point
			// under the finger.
			var diff = (_anchoredPos - vPos);
			LookAtTarget.position += diff;

			// Fix elasticity after moving
			var offset = CalculateOffset();
			if (CurrentMovementType == MovementType.Elastic && offset.magnitude > 0)
			{
				var position = LookAtTarget.position;
				if (offset.y != 0)
					position.y -= RubberDelta(offset.y, CameraBounds.size.y, Elasticity);
				if (offset.z != 0)
					position.z -= RubberDelta(offset.z, CameraBounds.size.z, Elasticity);
				LookAtTarget.position = position;
			}
		}
	}

	/// <summary>
	/// Differs from the plane version in three ways: x is kept while y and z are clamped, clamping
	/// is not logged, and the UI camera follows the temporary field of view used for the right-hand
	/// measurement.
	/// </summary>
	public override void animateChangePosition(Position4D newPosition, float time = 1f, Action onAnimateComplete = null,
		TargetScreenPosition anchor = TargetScreenPosition.Center)
	{
		if (cameraAnimated)
		{
			TheGame.ioc.getClass<ILog>()
				.LogError(GetType().ToString(), "camera is already animated!");
			onAnimateComplete?.Invoke();
			return;
		}

		cameraAnimated = true;
		_onAnimateTranslateComplete = onAnimateComplete;
		float targetFov;
		if (anchor == TargetScreenPosition.RightZoomed)
			targetFov = Mathf.Clamp(
				FovMinMaxDefault.x + (TargetCamera.fieldOfView - FovMinMaxDefault.x) * .1f,
				FovMinMaxDefault.x, FovMinMaxDefault.y);
		else if (anchor == TargetScreenPosition.Zoom)
			targetFov = newPosition.w;
		else
			targetFov = TargetCamera.fieldOfView;
		Vector3 targetPosition;

		if (anchor == TargetScreenPosition.Zoom)
			targetPosition = getPosition().toPosition3D().toVector();
		else if (anchor == TargetScreenPosition.Center)
			targetPosition = newPosition.toVector();
		else
		{
			var initialFOV = TargetCamera.fieldOfView;
			TargetCamera.fieldOfView = targetFov;
			ChangeAdditionalFOV(TargetCamera.fieldOfView);
			var w = Screen.width;
			var h = Screen.height;
			var centerPos = GetPlanePos(new Vector2(w / 2, h / 2));
			var panelPos = GetPlanePos(new Vector2(w - (w / 4), h / 2));
			TargetCamera.fieldOfView = initialFOV;
			ChangeAdditionalFOV(TargetCamera.fieldOfView);
			var delta = panelPos - centerPos;
			targetPosition = newPosition.toVector() - delta;
		}

		var bounds = new Bounds(CameraBounds.center + this.transform.position, CameraBounds.size);

		var protectedPoint = new Vector3(
			targetPosition.x,
			Mathf.Clamp(targetPosition.y, bounds.min.y, bounds.max.y),
			Mathf.Clamp(targetPosition.z, bounds.min.z, bounds.max.z));
		StartCoroutine(startTweenWithDelay(time, new Position4D(protectedPoint.x, protectedPoint.y, protectedPoint.z, targetFov)));
	}

	protected override void restoreFOV(object dummy)
	{
		base.restoreFOV(dummy);
		// onRestore fires only after the base restore has run.
		onRestore?.Invoke();
	}

	protected override Vector3 protectFromLevelEdge(Vector3 position)
	{
		// Returns the coordinates unchanged, so no edge adjustment happens in this controller.
		return new Vector3(position.x, position.y, position.z);
	}
	#endregion
}
