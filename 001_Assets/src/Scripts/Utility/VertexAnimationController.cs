/*
 * Each frame, four phase accumulators advance at fixed ratios of windFrequency. The mean of their
 * sines blends the wind vector, and the result is published with flutter as the global _Wind
 * color, while windFrequency goes to _FlutterFreqScale.
 */
using Core;
using System;
using UnityEngine;

namespace GameGraphics {
    public class VertexAnimationController : MonoBehaviour
    {
        private Vector4 _time;

        public Vector3 wind = new Vector3(1.0f, 1.0f, 1.0f);
        public float windFrequency = 1;

        public float flutter = 1;
        [Range(0, 1)]
        public float bendAmp = 0.5f;

        void Start()
        {   
        }

        // Update is called once per frame
        void Update()
        {
            // The four rates differ, so the sines drift in and out of phase rather than moving
            // together.
            _time.x += Time.deltaTime * windFrequency*1.975f;
            _time.y += Time.deltaTime * windFrequency*0.793f;
            _time.z += Time.deltaTime * windFrequency*0.375f;
            _time.w += Time.deltaTime * windFrequency*0.193f;

            // The sine mean in [-1,1] maps to [0,1], so each axis ranges from wind*(1-bendAmp) up
            // to wind. For example, with wind (1,1,1), bendAmp 0.5 and a mean of 0, each axis is
            // 0.5+0.5*0.5=0.75.
            Vector3 adjWind = wind*(1-bendAmp) + wind*(Vector4SinSum(_time)*0.5f+0.5f)*bendAmp;
            Color finalColor = new Color(adjWind.x, adjWind.y, adjWind.z, flutter);
            Shader.SetGlobalColor(ShaderCachedProperties._Wind, finalColor);

            Shader.SetGlobalFloat(ShaderCachedProperties._FlutterFreqScale, windFrequency);
        }

        float Vector4SinSum(Vector4 v)
        {
            return (Mathf.Sin(v.x) * 0.25f + Mathf.Sin(v.y) * 0.25f + Mathf.Sin(v.z) * 0.25f + Mathf.Sin(v.w) * 0.25f);
        }
    }
}
