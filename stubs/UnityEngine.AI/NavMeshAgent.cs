// Stand-in for the Unity navigation agent (UnityEngine.AI.NavMeshAgent): paths are straight lines; the agent moves its object along them at its speed.
using System;

namespace UnityEngine.AI
{
	// A MonoBehaviour here, so that the frames move it.
	public class NavMeshAgent : MonoBehaviour
	{
		private Vector3 _destination;

		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float stoppingDistance;
		public float radius = 0.5f;
		public int avoidancePriority = 50;
		public bool autoRepath = true;
		public bool updateRotation = true;
		public bool isStopped;

		public bool hasPath { get; private set; }
		public bool pathPending { get { return false; } }
		public bool isOnNavMesh { get { return enabled; } }
		public Vector3 destination { get { return _destination; } set { SetDestination(value); } }
		// Straight paths: the next corner is the destination.
		public Vector3 steeringTarget { get { return hasPath ? _destination : transform.position; } }

		public bool SetDestination(Vector3 target)
		{
			_destination = target;
			hasPath = true;
			return true;
		}

		/// <summary>
		/// Always a complete straight path from the current position; Unity returns a partial or
		/// invalid path when the mesh does not connect the points.
		/// </summary>
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
		{
			path.corners = new[] { transform.position, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}

		public bool SetPath(NavMeshPath path)
		{
			if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.corners.Length == 0)
			{
				return false;
			}
			return SetDestination(path.corners[path.corners.Length - 1]);
		}

		public void ResetPath()
		{
			hasPath = false;
		}

		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition;
			_destination = newPosition;
			hasPath = false;
			return true;
		}

		public void Stop()
		{
			isStopped = true;
		}

		public void Resume()
		{
			isStopped = false;
		}

		private void Update()
		{
			if (!enabled || !hasPath || isStopped)
			{
				return;
			}
			Vector3 from = transform.position;
			float dx = _destination.x - from.x, dy = _destination.y - from.y, dz = _destination.z - from.z;
			float distance = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
			float step = speed * Time.deltaTime;
			// Unlike Unity's agent, the object moves straight at full speed, with no acceleration,
			// turning or stopping distance. Within one step it snaps to the destination and the
			// path is dropped.
			if (distance <= step || distance <= 1e-5f)
			{
				transform.position = _destination;
				hasPath = false;
				return;
			}
			float k = step / distance;
			transform.position = new Vector3(from.x + dx * k, from.y + dy * k, from.z + dz * k);
		}
	}
}
