/*
 * Draws falling rain as a column of stacked particle meshes that scroll downward and wrap around.
 * The whole rig jumps to a followed transform when that transform nears the edge of its box. Start
 * builds BUFFER_LENGTH child slices Size.y apart, each with its own random mesh from CreateMesh
 * and the shared Material. Update moves the slices down and wraps them, and LateUpdate recenters
 * the rig after other objects have moved for the frame.
 */
using UnityEngine;

public class RainController : MonoBehaviour
{
	private const float BorderDistancePercent = 0.2f;

	private GameObject[] _buffer;

	public int NumberOfParticles = 400;
	public int BUFFER_LENGTH = 2;
	public Vector3 Size = Vector3.one;
	public float FallingSpeed = 20f;
	public float ParticleSize = 0.2f;
	public float FlakeRandom = 0.1f;
	public Material Material;
	public Transform followObject;

	private void Start()
	{
		_buffer = new GameObject[BUFFER_LENGTH];

		Material[] materials = { Material };

		for (int i = 0; i < BUFFER_LENGTH; i++)
		{
			_buffer[i] = new GameObject ("Rain" + i);
			_buffer[i].transform.parent = transform;
			_buffer[i].transform.localPosition = new Vector3 (0, i * Size.y, 0);
			_buffer[i].transform.localRotation = Quaternion.identity;
			MeshFilter meshfilter = _buffer[i].AddComponent<MeshFilter>();
			meshfilter.sharedMesh = CreateMesh ();
			MeshRenderer renderer = _buffer[i].AddComponent<MeshRenderer>();
			renderer.sharedMaterials = materials;
		}
	}

	private void Update ()
	{
		for (int i = 0; i < BUFFER_LENGTH; i++)
		{
			GameObject tmp = _buffer [i];
			tmp.transform.localPosition -= Vector3.up * Time.deltaTime * FallingSpeed;

			// A slice that falls more than one height below the origin goes back to the top slot.
			// With two slices of height 1 they start at 0 and 1, and one that passes -1 is moved
			// to 1.
			if (tmp.transform.localPosition.y < -Size.y) 
			{
				Vector3 position = tmp.transform.localPosition;
				position.y = (BUFFER_LENGTH - 1) * Size.y;
				tmp.transform.localPosition = position;
			}
		}
	}

	private void LateUpdate ()
	{
		if (followObject == null)
		{
			return;
		}

		// The inner region reaches 30% of the box size on each side of the center, so with Size.x
		// 10 the follower may move 3 units along x before the rig moves. Only x and z are checked,
		// but the whole position, y included, is copied.
		Vector2 borderLength = new Vector2(Size.x / 2f - Size.x * BorderDistancePercent, 
										   Size.z / 2f - Size.z * BorderDistancePercent);

		bool isInCurrentRange = followObject.position.x >= transform.position.x - borderLength.x && followObject.position.x <= transform.position.x + borderLength.x
			&& followObject.position.z >= transform.position.z - borderLength.y && followObject.position.z <= transform.position.z + borderLength.y;

		if (!isInCurrentRange)
		{
			transform.position = followObject.position;
		}
	}
		
	private void OnDrawGizmosSelected ()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube (transform.position, Size);
	}

	public Mesh CreateMesh()
	{
		// setup mesh
		Mesh mesh = new Mesh();
		// Needs a camera tagged MainCamera when called. Its right vector fixes the quads' width
		// direction once, so the flakes do not turn if the camera rotates later.
		Camera c = Camera.main;
		Vector3 camPos = c.transform.right;
		Vector3 camUp = Vector3.up;
		Vector3[] vertices = new Vector3[NumberOfParticles * 4];
		Vector2[] uvs = new Vector2[NumberOfParticles * 4];
		Vector2[] uvs2 = new Vector2[NumberOfParticles * 4];
		Vector3[] normals = new Vector3[NumberOfParticles * 4];
		int[] triangles = new int[NumberOfParticles * 6];
		// setup snow flakes
		for (int i = 0; i < NumberOfParticles; i++)
		{
			int stride = i * 4;
			int triStride = i * 6;
			Vector3 pos = new Vector3(Size.x * Random.value,
			                      Size.y * Random.value,
			                      Size.z * Random.value) - Size * 0.5f;
			float rand = Random.value;
			// Each flake is a quad with half-width ParticleSize times 0.09 and half-height
			// ParticleSize plus up to FlakeRandom. It is centered at a random point inside the box
			// around the local origin.
			float partSize = ParticleSize * 0.09f;
			float flakeSize = ParticleSize + rand * FlakeRandom;
			vertices[stride + 0] = pos - camPos * partSize - camUp * flakeSize;
			vertices[stride + 1] = pos + camPos * partSize - camUp * flakeSize;
			vertices[stride + 2] = pos + camPos * partSize + camUp * flakeSize;
			vertices[stride + 3] = pos - camPos * partSize + camUp * flakeSize;
			normals[stride + 0] = -c.transform.forward;
			normals[stride + 1] = -c.transform.forward;
			normals[stride + 2] = -c.transform.forward;
			normals[stride + 3] = -c.transform.forward;
			uvs[stride + 0] = new Vector2(0, 0);
			uvs[stride + 1] = new Vector2(1, 0);
			uvs[stride + 2] = new Vector2(1, 1);
			uvs[stride + 3] = new Vector2(0, 1);
			// One second-UV value per quad, shared by its four vertices. Integer Random.Range
			// excludes the upper bound, so x is one of -8, -4, 0 or 4 and y is -1 or 0.
			uvs2[stride + 0] = new Vector2(Random.Range(-2, 2) * 4, Random.Range(-1, 1) * 1);
			uvs2[stride + 1] = new Vector2(uvs2[stride + 0].x, uvs2[stride + 0].y);
			uvs2[stride + 2] = new Vector2(uvs2[stride + 0].x, uvs2[stride + 0].y);
			uvs2[stride + 3] = new Vector2(uvs2[stride + 0].x, uvs2[stride + 0].y);
			
			triangles[triStride + 0] = stride + 0;
			triangles[triStride + 1] = stride + 1;
			triangles[triStride + 2] = stride + 2;
			triangles[triStride + 3] = stride + 0;
			triangles[triStride + 4] = stride + 2;
			triangles[triStride + 5] = stride + 3;
		}
		
		// update mesh
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.uv2 = uvs2;
		mesh.RecalculateBounds();
		
		return mesh;
	}
}
