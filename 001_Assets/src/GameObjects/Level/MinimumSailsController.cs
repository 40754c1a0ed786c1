/*
 * Animates sail flutter by writing a running time, a wind-scaled amplitude and a frequency scale
 * into a material every frame. Start keeps the first child renderer material that uses the
 * Pirates/Sail shader. Update returns early when no such material was found.
 */
using UnityEngine;

public class MinimumSailsController : MonoBehaviour 
{
	[Range(0, 1)]
	public float WindStrength;

	private Material _sailsMaterial;
	private float _localTime;
	public float VertexAnimAmpScale = 1f;
	public float VertexAnimFreqScale = 1f;
	public float VertexAnimSpeedScale = 1f;
	private void Start() 
	{
		// Getting main material from child renderer.
		MeshRenderer[] child = GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer child2 in child)
		{
			if (_sailsMaterial == null && child2.sharedMaterial.shader.name == "Pirates/Sail")
			{
				// This is the shared material, so the values set in Update reach every renderer
				// that uses this same material asset.
				_sailsMaterial = child2.sharedMaterial;
			}
		}
	}

	private void Update() 
	{
		if (_sailsMaterial == null)
		{
			return;
		}
	
		float timeScale = 	this.VertexAnimSpeedScale;
		
		
		// Time is summed frame by frame rather than taken from Time.time. A change to
		// VertexAnimSpeedScale therefore changes the animation rate without jumping to a new
		// phase.
		this._localTime += Time.deltaTime * timeScale;
		
		
		_sailsMaterial.SetFloat(ShaderCachedProperties._LocalTime, this._localTime);
		// WindStrength is kept between 0 and 1, so the amplitude runs from 0 up to
		// VertexAnimAmpScale.
		float windAmp = 	this.WindStrength * 	this.VertexAnimAmpScale ;
		_sailsMaterial.SetFloat(ShaderCachedProperties._FlutterScale, windAmp);
		
		float windFreqScale = VertexAnimFreqScale;
		_sailsMaterial.SetFloat(ShaderCachedProperties._FlutterFreqScale, windFreqScale);
	}
}
