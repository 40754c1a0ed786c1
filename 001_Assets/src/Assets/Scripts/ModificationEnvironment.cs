/*
 * Changes the scene's look for a battle modification. setupEnvironment records the current
 * RenderSettings fog, then picks one effect by name: rain enables the rain object, fog overrides
 * fog colour and density under the FOGOBERRIDE shader keyword, and poison does both with the
 * poison object. Each of these also turns the sun off. setDefault undoes the effects and writes
 * back the recorded fog, so it depends on setupEnvironment having run. OnDestroy clears the
 * keyword because shader keywords are global and outlive this component.
 */
using UnityEngine;

public class ModificationEnvironment : MonoBehaviour
{
    public GameObject rainEnvironment;
    public GameObject poisonEnvironment;
    public GameObject sun;
    public Color fogColor;
    public float fogDensity;
    public Color poisonColor;
    public float poisonDensity;
    public bool fogAvailable = true;

    private Color _defaultFogColor;
    private float _defaultFogDensity;

    void OnDestroy()
    {
        Shader.DisableKeyword("FOGOBERRIDE");
    }

    public void setupEnvironment(string modificationName)
    {
        _defaultFogColor = RenderSettings.fogColor;
        // A second call without setDefault in between records the overridden fog as the default.
        _defaultFogDensity = RenderSettings.fogDensity;

        switch (modificationName)
        {
            case "fog":
                    setupFog();
                    break;
            case "poison_gas":
                    setupPoison();
                    break;
            case "rain":
                    setupRain();
                    break;
            default:
                break;
        }
    }

    public void setDefault()
    {
        if (rainEnvironment != null)
           rainEnvironment.SetActive(false);

        if (poisonEnvironment != null)
           poisonEnvironment.SetActive(false);

        Shader.DisableKeyword("FOGOBERRIDE");

        if(sun != null)
            sun.SetActive(true);

        // Without an earlier setupEnvironment these fields are still zeroed, so the fog becomes
        // transparent black with zero density.
        RenderSettings.fogColor = _defaultFogColor;
        RenderSettings.fogDensity = _defaultFogDensity;
    }

    void setupRain()
    {
        if (rainEnvironment == null)
            return;

        rainEnvironment.SetActive(true);
        if (sun != null)
            sun.SetActive(false);
    }

    void setupFog()
    {
        // With fogAvailable false, fog and sun are left exactly as they were.
        if (!fogAvailable)
            return;

        Shader.EnableKeyword("FOGOBERRIDE");
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        
        if (sun != null)
            sun.SetActive(false);
    }

    void setupPoison()
    {
        // Without the poison object, the fog and the sun are left unchanged too.
        if (poisonEnvironment == null)
            return;

        RenderSettings.fogColor = poisonColor;
        RenderSettings.fogDensity = poisonDensity;
        
        Shader.EnableKeyword("FOGOBERRIDE");
        poisonEnvironment.SetActive(true);
        
        if (sun != null)
            sun.SetActive(false);
    }
}
