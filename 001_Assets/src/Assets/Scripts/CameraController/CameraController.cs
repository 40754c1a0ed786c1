/*
 * Abstract base for a map camera that moves a look-at target and keeps TargetCamera at LocalOffset
 * from it, looking at it. Pointer events from InputHandler, subscribed in OnEnable, fill a touch
 * list whose count picks no drag, a one-finger drag or a two-finger pinch. Each press stores a
 * plane anchor, and each drag or pinch event calls the abstract RefreshCamera. Animated moves go
 * through startTweenWithDelay, which saves _fromPosition and _toPosition and runs an iTween that
 * calls setAnimatedPosition every step and animateComplete at the end. While cameraAnimated is
 * true, game input is blocked.
 */
using Core;
using Game.Cameras;
using GameGraphics;
using Platform;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public abstract class CameraController : MonoBehaviour, Game.Cameras.IPlayerCamera
{
    /// <summary>
    /// Chosen only by RefreshDragType from the touch count: 0 gives None, 1 gives Drag, 2 or more
    /// gives Pinch.
    /// </summary>
    public enum DragType
    {
        None,
        Drag,
        Pinch
    }

    public enum MovementType
    {
        Unrestricted,
        Elastic,
        Clamped
    }

    /// <summary>
    /// Active pointers in press order; a pinch uses indices 0 and 1, so a third finger is ignored.
    /// Emptied on enable, disable and at tween start.
    /// </summary>
    protected List<PointerEventData> _pinchTouches = new List<PointerEventData>();
    /// <summary>
    /// Plane displacement from OnDrag; zeroed on every pointer down and by stopElasticVelocity.
    /// </summary>
    protected Vector3 _velocity = new Vector3();
    /// <summary>
    /// Stays 1 unless Start finds 2x2 or 4x4 downsampling, which set 0.5 or 0.25.
    /// </summary>
    protected float _inputScale = 1f;

    protected const float INERTIA_VELOCITY_TRESHOLD = .0100f;
    /// <summary>
    /// Plane point where the current drag or pinch began; OnDrag measures each move from it.
    /// </summary>
    protected Vector3 _anchoredPos;
    protected float _pinchStartDist;
    protected float _pinchStartFov;

    [Tooltip("Maximum object y position at which level edge not seen")]
    public float LookAtTargetMaxY = 20;

    [Tooltip("How much has to pass to enable inertia.")]
    public float InertiaThreshold = 3;

    [Range(.01f, 0.99f)]
    public float DecelerationRate = 0.135f;

    /// <summary>
    /// x is the minimum and y the maximum field of view that a pinch start clamps to; z is the
    /// field of view Start applies.
    /// </summary>
    public Vector3 FovMinMaxDefault = new Vector3(20, 30, 25);

	[Range(0f, 1f)]
    public float ZoomSensitivity = 0.5f;

	[Range(0f, 1f)]
    public float ZoomSensitivityEditor = .01f;

    public Camera TargetCamera;

    [Tooltip("Place to roll LookAtTarget on. Supposedly.")]
    public Transform Plane;

    [Tooltip("TargetCamera follows this position with LocalOffset and rotates to look at it.")]
    public Transform LookAtTarget;

    [Tooltip("Offset for TargetCamera following LookAtTarget.")]
    public Vector3 LocalOffset = new Vector3(0, 30, -30);

    protected float _zoomVelocity = 0.0f;

    protected DragType _dragType;
    public MovementType CurrentMovementType;

    [Range(0f, 1f)]
    public float Elasticity = 0.1f;

    public bool Inertia = false;

    public Vector3 StartCameraOffset = Vector3.zero;

    [Tooltip("Restrict TargetCamera movement in these bounds.")]
    public Bounds CameraBounds;

    protected bool _cameraAnimated;
    private bool _isCameraUpdateEnabled = true;
    /// <summary>
    /// Set by setPosition; if a position was set before Start runs, Start keeps it and skips
    /// StartCameraOffset and the default field of view.
    /// </summary>
    private bool _cameraPositionSet = false;

    /// <summary>
    /// Run once by animateComplete and then cleared.
    /// </summary>
    protected System.Action _onAnimateTranslateComplete;

    public GlobalMapInputHandler InputHandler;

    protected abstract Vector3 CalculateOffset();
    protected abstract void RefreshCamera(float zoomDistanceDelta = 0);
    /// <summary>
    /// Maps a screen point to a world point on the plane; every drag and pinch anchor comes from
    /// it.
    /// </summary>
    protected abstract Vector3 GetPlanePos(Vector2 screenPos);

	public abstract void animateChangePosition(Data.Position4D newPosition, float time = 1, System.Action onAnimateComplete = null, TargetScreenPosition anchor = TargetScreenPosition.Center);

    private LazyInjection<IGameEffects> _gameEffects = new LazyInjection<IGameEffects>();
    protected bool cameraAnimated
    {
        get { return _cameraAnimated; }
        // Each assignment blocks or unblocks input under the CameraTransition sender, so true and
        // false must be set in pairs. Writing _cameraAnimated directly skips the input block.
        set
        {
            _cameraAnimated = value;
            if (_cameraAnimated)
            {
                _gameEffects.instance.blockInput(true, null, GameGUI.BlockSender.CameraTransition);
            }
            else
            {
                _gameEffects.instance.unblockInput(GameGUI.BlockSender.CameraTransition);
            }
        }
    }

    private bool _cameraAnimatedOrTween
    {
        // Also true while any iTween component sits on this object, which covers tweens that never
        // set cameraAnimated.
        get { return cameraAnimated || GetComponent<iTween>() != null; }
    }

    public bool isCameraAnimated
    {
        get { return cameraAnimated; }
    }

	public bool isCameraUpdateEnabled
	{
		get {
			return _isCameraUpdateEnabled;
		}
		set{
			_isCameraUpdateEnabled = value;
		}
	}

    protected virtual void ChangeAdditionalFOV( float field ) { }

    private void Start()
    {
        if (!_cameraPositionSet)
        {
            LookAtTarget.position = Plane.position + StartCameraOffset;
            TargetCamera.fieldOfView = FovMinMaxDefault.z;
            ChangeAdditionalFOV(TargetCamera.fieldOfView);
        }
        // Assigning false calls unblockInput, which releases any CameraTransition block unless an
        // animation has already started.
        if (!_cameraAnimated)
            cameraAnimated = false;

        // If the manager, its settings or the current data are missing, _inputScale stays 1.
        IQualityManager qualityManager = TheGame.ioc.getClass<IQualityManager>();
        if (qualityManager != null && qualityManager.settings != null && qualityManager.settings.CurrentSettings != null)
        {
            GraphicsSettings.Data settings = qualityManager.settings.CurrentSettings;
            if (settings.GeneralDownsample == GraphicsSettings.GeneralDownsample.Downsample2x2)
            {
                _inputScale = 0.5f;
            }
            else if (settings.GeneralDownsample == GraphicsSettings.GeneralDownsample.Downsample4x4)
            {
                _inputScale = 0.25f;
            }
        }
        
        // restoreFOV and stopElasticVelocity take one object argument so they can serve as
        // listeners here. OnDestroy removes both.
        _eventDispatcher.instance.addEventListener("interact_with_zoomed_stop", restoreFOV);
        _eventDispatcher.instance.addEventListener("dialog_showed", stopElasticVelocity);
    }

    private LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();

    private void OnDestroy()
    {
        _eventDispatcher.instance.removeEventListener("interact_with_zoomed_stop", restoreFOV);
        _eventDispatcher.instance.removeEventListener("dialog_showed", stopElasticVelocity);
        // Releases the input block so it cannot outlive the camera.
        cameraAnimated = false;
    }

    private void OnEnable()
    {
        if (InputHandler != null)
        {
            InputHandler.Drag += OnDrag;
            InputHandler.Pinch += OnPinch;
            InputHandler.PointerDown += OnPointerDown;
            InputHandler.PointerUp += OnPointerUp;
        }
        else
        {
            TheGame.ioc.getClass<ILog>().LogError(GetType().ToString(), "InputHandler is null");
        }
        // Pointer releases that arrive while the component is disabled are never seen, so stale
        // touches are dropped here.
        _pinchTouches.Clear();
    }

    private void OnDisable()
    {
        if (InputHandler != null)
        {
            InputHandler.Drag -= OnDrag;
            InputHandler.Pinch -= OnPinch;
            InputHandler.PointerDown -= OnPointerDown;
            InputHandler.PointerUp -= OnPointerUp;
        }
        _pinchTouches.Clear();
    }

    private void OnPointerDown(PointerEventData obj)
    {
        // A press during an animation is not recorded, and its later release then finds nothing to
        // remove.
        if (_cameraAnimatedOrTween)
            return;

        // Stops any inertia at the moment of touch.
        _velocity.Set(0, 0, 0);
        _pinchTouches.Add(obj);

        RefreshDragType();
        switch (_dragType)
        {
            case DragType.Drag:
                _anchoredPos = GetPlanePos(obj.position);
                break;

            case DragType.Pinch:
                // Clamping first keeps _pinchStartFov inside the range. Example: touches on the
                // plane at (0,0,0) and (10,0,0) give anchor (5,0,0) and start distance 10.
                TargetCamera.fieldOfView = Mathf.Clamp(TargetCamera.fieldOfView, FovMinMaxDefault.x, FovMinMaxDefault.y);
                ChangeAdditionalFOV(TargetCamera.fieldOfView);
                Vector3 a = GetPlanePos(_pinchTouches[0].position);
                Vector3 b = GetPlanePos(_pinchTouches[1].position);
                Vector3 anchor = (a + b) * 0.5f;
                _anchoredPos = anchor;
                _pinchStartDist = Vector3.Distance(a, b);
                _pinchStartFov = TargetCamera.fieldOfView;
                break;
        }
    }

    private void OnPointerUp(PointerEventData obj)
    {
        // Matches by pointerId, so a release whose press was never recorded changes nothing.
        for (int i = 0; i < _pinchTouches.Count; i++)
        {
            if (_pinchTouches[i].pointerId == obj.pointerId)
            {
                _pinchTouches.RemoveAt(i);
                break;
            }
        }

        RefreshDragType();
        switch (_dragType)
        {
            case DragType.Drag:
                // When a pinch drops to one finger, the drag re-anchors on the remaining finger so
                // it continues from where that finger is.
                _anchoredPos = GetPlanePos(_pinchTouches[0].position);
                break;
        }
    }

    private void OnDrag(PointerEventData obj)
    {
        // Called for every drag event, whatever the drag type.
        RefreshCamera();
        if (_dragType == DragType.Drag)
        {
            Vector3 currentPos = GetPlanePos(obj.position);
            Vector3 dtpos = _anchoredPos - currentPos;
            // Example: anchor (0,0,0) and current (2,0,2) differ by about 2.83, which is under the
            // default threshold of 3, so velocity is zeroed.
            if (dtpos.magnitude > InertiaThreshold)
            {
                _velocity = dtpos;
            }
            else
            {
                _velocity = new Vector3();
            }
        }
    }

    private void OnPinch(GlobalMapInputHandler.PinchEventData obj)
    {
        RefreshCamera();
    }

    // transform overStretching via elastic function (ease out soft)
    public static float RubberDelta(float overStretching, float viewSize, float elastisity)
    {
        // Example: overStretching 10, viewSize 10, elasticity 0.1 gives (1-e^-1)*10*0.1*3 ≈ 1.90,
        // so the method returns about 8.10. Negative input keeps its sign through Mathf.Sign.
        float value = (1 - Mathf.Exp(-Mathf.Abs(overStretching / viewSize))) * viewSize * elastisity * 3 * Mathf.Sign(overStretching);
        float ret = overStretching - value;
        return ret;
    }

    protected void RefreshDragType()
    {
        if (_pinchTouches.Count == 0)
            _dragType = DragType.None;
        else if (_pinchTouches.Count == 1)
            _dragType = DragType.Drag;
        else
            _dragType = DragType.Pinch;
    }

    public void stopElasticVelocity(object dummy = null)
    {
        _velocity = Vector3.zero;
    }

    public void clearChangedPosition()
    {
        // With _toPosition null, restoreFOV returns at once.
        _toPosition = null;
    }

    /// <summary>
    /// Clears touches, stops any earlier tween of the same name, and records the start and end
    /// points. One frame later it runs a 0-to-1 tween that ignores timescale. It never sets
    /// cameraAnimated itself. With clearSavedPosition set, it waits until no animation flag or
    /// iTween component remains and then clears _toPosition.
    /// </summary>
    protected IEnumerator startTweenWithDelay( float time, Data.Position4D toPosition, bool clearSavedPosition = false )
    {
        _pinchTouches.Clear();
        RefreshDragType();

        // Stopping by name makes a new call replace a running move instead of running alongside
        // it.
        iTween.StopByName(gameObject, "setAnimatedPositionTween");

        _fromPosition = getPosition();
        _toPosition = toPosition;

        yield return null;

        iTween.ValueTo(gameObject, iTween.Hash(
                                       "from", 0,
                                       "to", 1f,
                                       "time", time,
                                       "easeType", iTween.EaseType.easeInOutQuad,
                                       "name", "setAnimatedPositionTween",
                                       "onUpdate", "setAnimatedPosition",
                                       "onComplete", "animateComplete",
                                 		"ignoreTimescale", true));

        if (clearSavedPosition)
        {
            while (_cameraAnimatedOrTween)
				{
					yield return null;
				}

            clearChangedPosition();
        }
    }

    private Data.Position4D _fromPosition;
    private Data.Position4D _toPosition;

    void setAnimatedPosition(float currentProgress)
    {
        // Example: from (0,0,0) at fov 20 to (10,0,0) at fov 30, progress 0.5 gives (5,0,0) and
        // fov 25. Unlike the public setPosition, this path does not cap the height.
        Vector3 position = Vector3.Lerp(_fromPosition.toVector(), _toPosition.toVector(), currentProgress);
        float fov = Mathf.Lerp(_fromPosition.w, _toPosition.w, currentProgress);

        setPosition(position, fov);
    }

    void animateComplete()
    {
        if (_onAnimateTranslateComplete != null)
        {
            _onAnimateTranslateComplete();
        }

        _onAnimateTranslateComplete = null;

        // Unblocks input before the completion event is dispatched.
        cameraAnimated = false;

        _eventDispatcher.instance.executeEventImmediately("camera_animation_complete", null);
    }

    public void setPosition(Data.Position4D position)
    {
        // The height is capped by protectFromLevelEdge before the camera is placed.
        setPosition(protectFromLevelEdge(position.toVector()), position.w);
    }

    protected virtual void restoreFOV(object dummy)
    {
        if (_toPosition == null)
        {
            return;
        }

        // Goes back to the last target point, capped in height, but with the field of view saved
        // at the tween start. startTweenWithDelay sets _fromPosition and _toPosition together.
        Data.Position4D destination = new Data.Position4D(protectFromLevelEdge(_toPosition.toVector()), _fromPosition.w);

        StartCoroutine(startTweenWithDelay(.5f, destination, true));
    }
        
    protected virtual Vector3 protectFromLevelEdge(Vector3 position)
    {
        // Example: with LookAtTargetMaxY 20, y 25 becomes 20 while x and z are kept.
        if (position.y <= LookAtTargetMaxY)
        {
            return position;
        }
        return new Vector3(position.x, LookAtTargetMaxY, position.z);
    }

    private void setPosition(Vector3 position, float fov)
    {
        LookAtTarget.position = position;
        // The offset goes through the target's transform, so its rotation and scale apply. The
        // default (0,30,-30) puts the camera 30 up and 30 back in the target's local axes.
        Vector3 final = LookAtTarget.TransformPoint(LocalOffset);
        TargetCamera.transform.position = final;
        TargetCamera.fieldOfView = fov;
        ChangeAdditionalFOV(TargetCamera.fieldOfView);
        
        _cameraPositionSet = true;
    }

    public Data.Position4D getPosition()
    {
        // w carries the field of view, matching what setPosition reads back.
        return new Data.Position4D(LookAtTarget.position, TargetCamera.fieldOfView);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // The bounds are drawn offset by this object's position.
        Gizmos.DrawWireCube(CameraBounds.center + transform.position, CameraBounds.size);
    }

}
