/*
 * Moves one flock member each frame by steering its velocity toward a blend of separation from
 * nearby boids, matching their headings, a pull toward the flock's transform and one toward the
 * neighbours' average position, plus a random push refreshed by a coroutine. Each boid reads other
 * boids' _normalizedVelocity, written at the end of their own Update, so it sees this frame's or
 * last frame's value depending on update order. Flock must be set before the first Update;
 * Flock.Start does this.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class Alighnment
{
    public float ToOriginForce = 50f;
    public float ToOriginRange = 100f;
    public float Gravity = 2f;
}

[System.Serializable]
public class Separation
{
    public float AvoidanceRadius = 50f;
    public float AvoidanveForce = 20f;
}

[System.Serializable]
public class Cohesion
{
    public float FollowVelocity = 4f;
    public float FollowRadius = 40f;
}

public class Boid : MonoBehaviour
{
    [System.NonSerialized]
    [HideInInspector]
    public Flock Flock;

    private Transform _origin;
    private Vector3 _velocity;
    private Vector3 _normalizedVelocity;
    private Vector3 _randomPush;
    private Vector3 _originPush;

    public float MinSpeed = 20f;
    public float TurnSpeed = 20f;
    public float RandomFreq = 20f;
    public float RandomForce = 20f;

    public Alighnment Alighnment = new Alighnment();
    public Separation Separation = new Separation();
    public Cohesion Cohesion = new Cohesion();

    [Range(1, 20f)]
    public int MaxIterations = 10;

    public float RandomTime
    {
        get { return 1f / RandomFreq; }
    }

    private void Start()
    {
        StartCoroutine(UpdateRandom());
    }

    private void Update()
    {
        // Skips the simulation while the game is effectively paused.
        if (Time.timeScale <= 0.001f)
        {
            return;
        }

        float v = _velocity.magnitude;
        Vector3 avgVelocity = Vector3.zero;
        Vector3 avgPosition = Vector3.zero;
        float count = 0;
        float f = 0f;
        float d = 0f;
        float distance;

        Vector3 myPosition = transform.position;
        Vector3 forceV;
        Vector3 toAvg;
        Vector3 dir;

        // Neighbours are scanned round-robin from just after this boid, wrapping to 0, visiting at
        // most MaxIterations entries; e.g. with 30 boids, index 28 and MaxIterations 10 it visits
        // 29, then 0 to 8.
        int start = Flock.Boids.IndexOf(this) + 1;

        if (start >= Flock.Boids.Count)
        {
            start = 0;
        }

        int i = Mathf.Min(MaxIterations, Flock.Boids.Count);

        while (i > 0)
        {
            var item = Flock.Boids[start];

            if (item != this)
            {
                Vector3 otherPosition = item.transform.position;

                avgPosition += otherPosition;
                count++;

                forceV = myPosition - otherPosition;
                distance = forceV.magnitude;

                if (distance < Cohesion.FollowRadius)
                {
                    // Strength uses AvoidanceRadius while the cut-off is FollowRadius; with
                    // defaults a neighbour 25 away gives f = 0.5 (push away), one 45 away gives f
                    // = -0.1 (slight pull).
                    f = 1.0f - (distance / Separation.AvoidanceRadius);

                    if (distance > 0)
                        avgVelocity += (forceV / distance) * f * Separation.AvoidanveForce;
                }

                // Heading matching grows with distance: a neighbour at FollowRadius adds its full
                // FollowVelocity along its heading.
                f = distance / Cohesion.FollowRadius;
                avgVelocity += item._normalizedVelocity * f * Cohesion.FollowVelocity;
            }

            --i;
            ++start;

            if (start >= Flock.Boids.Count)
            {
                start = 0;
            }
        }

        // Averages cover only the other boids visited; with none there is no pull toward the
        // group.
        if (count > 0)
        {
            avgVelocity /= count;
            toAvg = (avgPosition / count) - myPosition;
        }
        else
        {
            toAvg = Vector3.zero;
        }

        forceV = Flock.transform.position - myPosition;
        distance = forceV.magnitude;
        // Origin pull grows linearly with distance, e.g. 200 away with defaults gives 2 * 50 =
        // 100; at zero distance the previous _originPush is kept.
        d = distance / Alighnment.ToOriginRange;

        if (distance > 0)
        {
            _originPush = (forceV / distance) * d * Alighnment.ToOriginForce;
        }

        // Rescales up to MinSpeed; a zero velocity has no direction and is left alone.
        if (v < MinSpeed && v > 0)
        {
            _velocity = (_velocity / v) * MinSpeed;
        }

        dir = _velocity;
        // Damps the current velocity by its own fraction per second before the forces are added.
        dir -= dir * Time.deltaTime;
        dir += (_randomPush * Time.deltaTime);
        dir += (_originPush * Time.deltaTime);
        dir += (avgVelocity * Time.deltaTime);
        dir += (toAvg.normalized * Alighnment.Gravity * Time.deltaTime);

        // Turning is capped at TurnSpeed radians per second, while the length may change by up to
        // 100 per frame.
        _velocity = Vector3.RotateTowards(_velocity, dir, TurnSpeed * Time.deltaTime, 100f);
        transform.rotation = Quaternion.LookRotation(_velocity);
        transform.Translate(_velocity * Time.deltaTime, Space.World);
        _normalizedVelocity = _velocity.normalized;
    }

    private IEnumerator UpdateRandom()
    {
        while (true)
        {
            _randomPush = Random.insideUnitSphere * RandomForce;

            float t = RandomTime;

            // The wait is jittered by up to half the interval either way, e.g. 0.05 s becomes
            // 0.025 to 0.075 s.
            yield return new WaitForSeconds(t + Random.Range(-t / 2, t / 2));
        }
    }
}
