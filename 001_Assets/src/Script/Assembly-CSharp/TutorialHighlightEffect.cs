/*
 * Stops both particle systems at start, then emits one particle from each every frame while the
 * left mouse button is held. It does nothing unless both are assigned.
 */
using UnityEngine;

public class TutorialHighlightEffect : MonoBehaviour
{
	public ParticleSystem largeRing;
	public ParticleSystem vignette;

	void Start ()
	{
		if (largeRing) 
		{
			largeRing.Stop();
		}
		
		if (vignette) 
		{
			vignette.Stop();
		}
	}
	
	void Update ()
	{
		if(largeRing == null || vignette == null)
			return;

		if (Input.GetMouseButton(0))
		{
			largeRing.Emit(1);
			vignette.Emit(1);
		}
	}
}
