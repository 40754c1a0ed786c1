// Stand-in for the Unity navigation mesh (UnityEngine.AI.NavMesh): no mesh is baked; every point is on it.
namespace UnityEngine.AI
{
	public static class NavMesh
	{
		public const int AllAreas = -1;

		// The nearest point of the mesh is the point itself.
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
			return true;
		}
	}

	public struct NavMeshHit
	{
		public Vector3 position;
		public float distance;
		public bool hit;
	}

	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
		public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
	}
}
