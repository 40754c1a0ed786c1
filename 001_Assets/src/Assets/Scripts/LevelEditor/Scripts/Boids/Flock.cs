/*
 * Spawns BoidCount boids at its own position, registers each in Boids and gives it a
 * back-reference, then moves itself along WayPoints in a loop so the boids' origin pull drags them
 * along. Update always translates forward at Speed and slerps its rotation toward the current
 * waypoint, moving to the next once within TresholdDist and wrapping to the first. OnDestroy
 * destroys the spawned boids. When selected, gizmos draw the closed waypoint loop, with the
 * segment ending at the current target in red.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flock : MonoBehaviour
{
    private int _currentPointIndex;

    public GameObject BoidPrefab;

    public Transform[] WayPoints;

    public int BoidCount = 10;

    public float Speed = 100f;

    public float TresholdDist = 2f;

    [HideInInspector]
    [System.NonSerialized]
    public List<Boid> Boids = new List<Boid>();

    private void Start()
    {
        for (int i = 0; i < BoidCount; i++)
        {
            GameObject boid = Instantiate(BoidPrefab);
            boid.transform.position = transform.position;
            Boid boidComp = boid.GetComponent<Boid>();

            boidComp.Flock = this;
            Boids.Add(boidComp);
        }
    }

    private void OnDestroy()
    {
        // Removes from the front until empty; boids already destroyed are just dropped from the
        // list.
        while (Boids.Count > 0)
        {
            var boid = Boids[0];

            if (boid != null && boid.gameObject != null)
            {
                DestroyImmediate(boid.gameObject);
            }

            Boids.RemoveAt(0);
        }
    }

    private void Update()
    {
        // WayPoints needs at least one element here, or the index is out of range.
        Vector3 p = WayPoints[_currentPointIndex].position;

        transform.Translate(Vector3.forward * Speed * Time.deltaTime);
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(p - transform.position), 1f * Time.deltaTime);

        if (Vector3.Distance(p, transform.position) < TresholdDist)
        {
            _currentPointIndex++;

            if (_currentPointIndex >= WayPoints.Length)
            {
                _currentPointIndex = 0;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (WayPoints == null || WayPoints.Length < 2)
        {
            return;
        }

        for (int i = 0; i < WayPoints.Length - 1; i++)
        {
            DrawLine(WayPoints[i], WayPoints[i + 1]);
        }

        // Closes the loop from the last waypoint back to the first.
        DrawLine(WayPoints[WayPoints.Length - 1], WayPoints[0]);
    }

    private void DrawLine(Transform p1, Transform p2)
    {
        if (p1 == null)
        {
            return;
        }

        if (p2 == null)
        {
            return;
        }

        Transform moveTo = WayPoints[_currentPointIndex];

        if (p2 == moveTo)
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.white;
        }

        Gizmos.DrawLine(p1.position, p2.position);
    }
}
