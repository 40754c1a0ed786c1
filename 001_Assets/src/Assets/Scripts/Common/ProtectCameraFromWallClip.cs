/*
 * Pulls a cutscene camera forward along its parent's forward axis so that colliders on the
 * dontClipMask layers do not hide the cutscene heroes, and can also drive a dolly-zoom field of
 * view. Start and every scenes-loaded event find the CutscenePlayer and call Reset, which records
 * the frustum height at the farthest on-screen hero. Each LateUpdate then casts a ray from a point
 * ahead of the parent back towards it and binary-searches a clear spot for each hero. It eases the
 * camera's local z towards the closest spot and, while a dolly distance is set, picks the field of
 * view that keeps the recorded height.
 */
using Core;
using UnityEngine;

[ExecuteInEditMode]
public class ProtectCameraFromWallClip : MonoBehaviour
{
    /// <summary>
    /// When set, draws the search rays in blue and the final from-to line in the Scene view; with
    /// ExecuteInEditMode this also works outside play mode.
    /// </summary>
    public bool visualiseInEditor;

    /// <summary>
    /// True for the current frame when any raycast in LateUpdate hit a masked collider; reset to
    /// false each time LateUpdate passes its guard.
    /// </summary>
    public bool isProtect { get; private set; }

    /// <summary>
    /// A mask of 0 selects no layers, so no raycast hits and the camera is never pulled in until
    /// layers are chosen.
    /// </summary>
    public LayerMask dontClipMask = 0;
    public float transitionTime = 0.15f;
    /// <summary>
    /// Bisection steps per hero; the step halves each time, so 5 steps place the camera to within
    /// 1/32 of the searched segment.
    /// </summary>
    [Range(1, 5)]
    public int iterationsCount = 5;
    public Camera mainCamera;

    private Vector3 _velocity;
    private CutscenePlayer _cutsceneHelper;
    private float _defaultHeight;
    private float _dollyZoomDist;

    /// <summary>
    /// Snaps the camera back onto its parent and clears the smoothing velocity and dolly distance.
    /// It also stores the frustum height at the farthest visible hero, which is the height the
    /// dolly zoom keeps constant.
    /// </summary>
    public void Reset()
    {
        if (mainCamera == null || mainCamera.transform.parent == null) return;

        mainCamera.transform.localPosition = default;
        _velocity = default;
        _defaultHeight = FrustumHeightAtDistance(GetMaxDistance());
        _dollyZoomDist = 0;
    }

    public void UpdateDollyZoom(float distance)
    {
        _dollyZoomDist = distance;
    }

    /// <summary>
    /// Returns the largest parent-to-hero distance among heroes in front of the camera whose
    /// viewport x and y lie between -1 and 1. Returns 0 when there is no CutscenePlayer or no hero
    /// qualifies.
    /// </summary>
    private float GetMaxDistance()
    {
        if (_cutsceneHelper == null) return 0f;

        float maxDist = 0;
        Transform camParent = mainCamera.transform.parent;

        for (int i = 0; i < _cutsceneHelper.cutsceneHeroes.Count; i++)
        {
            var t = _cutsceneHelper.cutsceneHeroes[i].transform.position;
            var screenPos = mainCamera.WorldToViewportPoint(t);
            if (screenPos.x > -1 && screenPos.x < 1 && screenPos.y > -1 && screenPos.y < 1 && screenPos.z > 0)
            {
                var dist = Vector3.Distance(camParent.position, t);
                if (maxDist < dist)
                {
                    maxDist = dist;
                }
            }
        }
        return maxDist;
    }

    /// <summary>
    /// Returns float.MaxValue when the hero list is empty.
    /// </summary>
    private float GetMinDistance()
    {
        float minDist = float.MaxValue;
        Transform camParent = mainCamera.transform.parent;

        for (int i = 0; i < _cutsceneHelper.cutsceneHeroes.Count; i++)
        {
            var t = _cutsceneHelper.cutsceneHeroes[i].transform.transform.position;
            var dist = Vector3.Distance(camParent.position, t);
            if (minDist > dist)
            {
                minDist = dist;
            }
        }
        return minDist;
    }

    /// <summary>
    /// For example, a 60 degree field of view at distance 10 gives 2 × 10 × tan 30° ≈ 11.55.
    /// </summary>
    private float FrustumHeightAtDistance(float distance)
    {
        return 2.0f * distance * Mathf.Tan(mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Inverse of FrustumHeightAtDistance: a height of 11.55 at distance 10 gives 60 degrees, and
    /// the same height at distance 5 gives about 98 degrees.
    /// </summary>
    private float FovForHeightAndDistance(float height, float distance)
    {
        return 2.0f * Mathf.Atan(height * 0.5f / distance) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Initialize runs once here and again after every scenes-loaded event, so a CutscenePlayer
    /// from a newly loaded scene is picked up.
    /// </summary>
    private void Start()
    {
        mainCamera = GetComponent<Camera>();
        var eventDispatcher = TheGame.ioc.getClass<IEventDispatcher>();
        if (eventDispatcher != null)
            eventDispatcher.addEventListener("SceneMapper.ScenesLoaded", Initialize);

        Initialize();
    }

    private void OnDestroy()
    {
        var eventDispatcher = TheGame.ioc.getClass<IEventDispatcher>();
        if (eventDispatcher != null)
            eventDispatcher.removeEventListener("SceneMapper.ScenesLoaded", Initialize);
    }

    private void Initialize(object dummy = null)
    {
        _cutsceneHelper = FindObjectOfType<CutscenePlayer>();
        Reset();
    }

    void LateUpdate()
    {
        if (mainCamera == null || mainCamera.transform.parent == null
            || _cutsceneHelper == null || _cutsceneHelper.cutsceneHeroes == null
            || _cutsceneHelper.cutsceneHeroes.Count == 0) return;

        isProtect = false;

        Transform camParent = mainCamera.transform.parent;
        // Without any hits, the target is the dolly point along the parent's forward axis.
        Vector3 camTargetPos = camParent.position + camParent.forward * _dollyZoomDist;
        Vector3 from;
        float finalDist = 1f;
        float maxDistance = GetMaxDistance();

        // The search segment starts maxDistance ahead of the parent, at the farthest hero's depth,
        // and runs back to the parent.
        from = camParent.position + camParent.forward * maxDistance;

        Vector3 backward = -camParent.forward * maxDistance;
        Vector3 direction = backward;
        {
            var ray = new Ray(from, backward);
            if (Physics.Raycast(ray, out RaycastHit hit, backward.magnitude, dontClipMask))
            {
                camTargetPos = hit.point;
                // A wall between that point and the parent shortens the segment to 99% of the hit
                // distance, so later samples stay just in front of the wall.
                direction *= hit.distance / backward.magnitude * 0.99f;
                isProtect = true;
            }
        }

        for (int i = 0; i < _cutsceneHelper.cutsceneHeroes.Count; i++)
        {
            Vector3 camToPos = _cutsceneHelper.cutsceneHeroes[i].transform.position;
            float midPoint = 1f;
            float curDistance = 1f;
            float finalPoint = 0f;
            Vector3 candidate = camParent.position;
            Vector3 candidatePos = camParent.position;
            bool insideScreen = false;

            // curDistance is the fraction along the segment. A blocked hero-to-candidate ray moves
            // it back by the halving step; a clear ray records it and moves it forward. For
            // example, blocked at 1, clear at 0.5 and blocked at 0.75 leaves finalPoint 0.5. A
            // clear first sample pushes it past 1 and ends the loop at once.
            for (int j = 0; j < iterationsCount; j++)
            {
                midPoint *= .5f;
                candidatePos = from + direction * curDistance;
                var dir = candidatePos - camToPos;
                var ray = new Ray(camToPos, dir);
                if (visualiseInEditor)
                {
                    Debug.DrawRay(ray.origin, dir, Color.blue);
                }
                if (Physics.Raycast(ray, out RaycastHit hit, dir.magnitude, dontClipMask))
                {
                    curDistance -= midPoint;
                    isProtect = true;
                }
                else
                {
                    if (curDistance > finalPoint)
                    {
                        finalPoint = curDistance;
                        candidate = candidatePos;
                    }
                    curDistance += midPoint;
                    insideScreen = true;
                }

                if (curDistance >= 1f)
                {
                    break;
                }
            }

            // With no clear sample, this hero keeps the current target and reports the fraction
            // the search ended at.
            if (!insideScreen)
            {
                finalPoint = curDistance;
                candidate = camTargetPos;
            }

            // The hero needing the shortest pull-back wins; finalDist starts at 1, so heroes clear
            // at the full segment leave the target unchanged.
            if (finalPoint < finalDist)
            {
                finalDist = finalPoint;
                camTargetPos = candidate;
            }
        }

        mainCamera.transform.localPosition = Vector3.SmoothDamp(mainCamera.transform.localPosition,
            camParent.InverseTransformPoint(camTargetPos), ref _velocity, transitionTime);
        // Only the parent-local z is kept, so the camera slides along its parent's forward axis
        // and never sideways.
        mainCamera.transform.localPosition = new Vector3(0f, 0f, mainCamera.transform.localPosition.z);

        if (_dollyZoomDist != 0)
        {
            // Keeps the frustum height stored by Reset at the distance from the search start to
            // the camera, clamped to 5 to 160 degrees.
            mainCamera.fieldOfView = FovForHeightAndDistance(_defaultHeight, 
                Vector3.Distance(from, mainCamera.transform.position));
            mainCamera.fieldOfView = Mathf.Clamp(mainCamera.fieldOfView, 5, 160);
        }

        if (visualiseInEditor)
        {
            Debug.DrawLine(from, camTargetPos);
        }

    }
}
