/*
 * On enable, gives the UI Image's material a random _AnimTex2_Speed between rnd2_1 and rnd2_2.
 * Each frame it sets realtime since startup as a global shader float. It also writes the current
 * time scale into the material's _UnscaledTime property.
 */
using UnityEngine;

public class MaterialRandomizer : MonoBehaviour
{
    public float rnd2_1, rnd2_2;


    private Material _mat;
    // Use this for initialization
    void OnEnable()
    {
        // Update does nothing while this is null, and so does the speed setup here.
        _mat = GetComponent<UnityEngine.UI.Image>().material;
        if (_mat)
        {
            float val = Random.Range(rnd2_1, rnd2_2);
            _mat.SetFloat(ShaderCachedProperties._AnimTex2_Speed, val);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_mat)
        {
            float time = UnityEngine.Time.realtimeSinceStartup;
            Shader.SetGlobalFloat(ShaderCachedProperties._TimeSinceStartup, time);

            _mat.SetFloat(ShaderCachedProperties._UnscaledTime, (Time.timeScale));
        }
    }
}
