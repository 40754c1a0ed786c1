/*
 * Mirrors healthColor into this object's Image material: OnEnable seeds the field from the
 * material, then Update and OnDisable write it back.
 */
using UnityEngine;

public class ChangeHealthColor : MonoBehaviour
{
	public Color healthColor;
	private Material _healthMaterial;

	private void OnEnable()
	{
		_healthMaterial = GetComponent<UnityEngine.UI.Image>().material;
		healthColor = _healthMaterial.GetColor(ShaderCachedProperties._HPColor);
	}

	private void OnDisable()
	{
		_healthMaterial.SetColor(ShaderCachedProperties._HPColor, healthColor);
	}

	private void Update()
	{
		_healthMaterial.SetColor(ShaderCachedProperties._HPColor, healthColor);
	}
}
