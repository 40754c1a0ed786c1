/*
 * Animates ship sails through blend shapes and the sail shader. Start records every blend shape of
 * each child skinned mesh, treating shape index 0 as the raise/lower shape and index 1 as the wind
 * push/pull shape, and finds the first material that uses the sail shader. Each Update moves the
 * raise shapes toward raised or lowered according to IsSailsRaised, which BattleShip toggles. It
 * then swings the wind shapes by WindStrength, writes all weights to their renderers, and pushes
 * time and flutter values into the material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShipSailsController : MonoBehaviour
{
    [Serializable]
    public class BlendshapeData
    {
        public string Name;
        public int Index;
        [Range(0, 100)] public float Weight;
        public SkinnedMeshRenderer Renderer;
        public float RandomValue;
        /// <summary>
        /// Per-shape timers: for raise shapes, x is elapsed raise time and y is the shape's own
        /// raise duration; for wind shapes, all four components are sine phases.
        /// </summary>
        public Vector4 Time;
    }

    public List<BlendshapeData> Blendshapes = new List<BlendshapeData>();
    public float VertexAnimAmpScale = 1f;
    public float VertexAnimFreqScale = 1f;
    public float VertexAnimSpeedScale = 1f;
    public bool IsSailsRaised = true;

    /// <summary>
    /// True once every raise shape's timer has reached its duration, and also true when there are
    /// no raise shapes.
    /// </summary>
    public bool IsSailsFullRaised
    {
        get
        {
            for (int i = 0; i < _upDown.Count; i++)
            {
                if (_upDown[i].Time.x < _upDown[i].Time.y)
                {
                    return false;
                }
            }

            return true;
        }
    }

    private List<BlendshapeData> _upDown;
    private List<BlendshapeData> _pushPull;

    private Material _sailsMaterial;
    private float _localTime = 0f;

    [Range(0f, 1f)] public float WindStrength;
    public AnimationCurve RaiseCurve;

    private Keyframe[] _raiseCurvekeys;

    void Start()
    {
        if (RaiseCurve != null)
        {
            _raiseCurvekeys = RaiseCurve.keys;
        }


        SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
        {
            Mesh mesh = skinnedMeshRenderer.sharedMesh;

            if (_sailsMaterial == null && skinnedMeshRenderer.sharedMaterial.shader.name == "Pirates/Sail")
            {
                _sailsMaterial = skinnedMeshRenderer.sharedMaterial;
            }

            int blendShapeCount = mesh.blendShapeCount;
            if (blendShapeCount > 0)
            {
                for (int j = 0; j < blendShapeCount; j++)
                {
                    BlendshapeData blendshape = new BlendshapeData();
                    blendshape.Name = mesh.GetBlendShapeName(j);
                    blendshape.Index = j;
                    blendshape.Renderer = skinnedMeshRenderer;
                    blendshape.RandomValue = UnityEngine.Random.value;
                    // Every timer component is seeded with the same random value in [0, 100], so
                    // phases differ from shape to shape.
                    blendshape.Time = Vector4.one * blendshape.RandomValue * 100;
                    Blendshapes.Add(blendshape);
                }
            }
        }

        if (_sailsMaterial == null)
        {
            MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
            // Falls back to plain mesh renderers when no skinned renderer uses the sail shader.
            MeshRenderer mini = meshRenderers.FirstOrDefault(ren => ren.sharedMaterial.shader.name == "Pirates/Sail");

            if (mini != null)
            {
                _sailsMaterial = mini.sharedMaterial;
            }
        }

        _upDown = Blendshapes.Where(b => b.Index == 0).ToList();
        _pushPull = Blendshapes.Where(b => b.Index == 1).ToList();

        for (int i = 0; i < _upDown.Count; i++)
        {
            BlendshapeData b = _upDown[i];
            float time = GetCurveDuration();
            // Each raise shape gets a duration between half and one and a half times the curve
            // length, so sails don't move in step; a curve length of 2 with random 0.25 gives 1.5.
            float t = time + UnityEngine.Mathf.Lerp(-time * 0.5f, time * 0.5f, b.RandomValue);
            b.Time.y = t;
        }

        UpdateMaterialProperties();
    }

    void Update()
    {
        // Skipped while the game is paused, which freezes weights and shader time.
        if (Time.timeScale <= 0.001f) return;

        for (int i = 0; i < _upDown.Count; i++)
        {
            BlendshapeData b = _upDown[i];

            if (IsSailsRaised)
            {
                b.Time.x += Time.deltaTime;
            }
            else
            {
                b.Time.x -= Time.deltaTime;
            }

            float time = GetCurveDuration();
            float ct = b.Time.y;
            // The timer is mapped to curve time by its share of this shape's duration; a curve
            // value of 1 gives weight 0, and 0 gives weight 100.
            float st = b.Time.x / ct;
            b.Time.x = UnityEngine.Mathf.Clamp(b.Time.x, 0, ct);
            float u = RaiseCurve.Evaluate(time * st);
            b.Weight = (1 - u) * 100;
        }

        for (int i = 0; i < _pushPull.Count; i++)
        {
            BlendshapeData b = _pushPull[i];
            // The four phases advance at unrelated rates, so their averaged sines form an
            // irregular wave.
            b.Time.x += Time.deltaTime * WindStrength * 2f * 1.975f;
            b.Time.y += Time.deltaTime * WindStrength * 2f * 0.793f;
            b.Time.z += Time.deltaTime * WindStrength * 2f * 0.375f;
            b.Time.w += Time.deltaTime * WindStrength * 2f * 0.193f;
            // At WindStrength 0 the weight is 100, and at 1 it swings 0–100 with the wave. At 0.5
            // it becomes 50 plus 12.5 times the wave average, so it ranges from 37.5 to 62.5.
            b.Weight = Mathf.Lerp(1f - WindStrength, (WindStrength * Vector4SinSum(b.Time)) * 0.5f + 0.5f, WindStrength) * 100;
        }

        for (int i = 0; i < Blendshapes.Count; i++)
        {
            BlendshapeData b = Blendshapes[i];
            b.Renderer.SetBlendShapeWeight(b.Index, b.Weight);
        }

        UpdateMaterialProperties();
    }

    private float Vector4SinSum(Vector4 v)
    {
        return (Mathf.Sin(v.x) + Mathf.Sin(v.y) + Mathf.Sin(v.z) + Mathf.Sin(v.w)) * 0.25f;
    }

    /// <summary>
    /// Writes to the shared material, so every renderer using it sees the same shader time and
    /// flutter; flutter amplitude scales with WindStrength.
    /// </summary>
    void UpdateMaterialProperties()
    {
        if (_sailsMaterial == null) return;
        float timeScale = VertexAnimSpeedScale;
        _localTime += Time.deltaTime * timeScale;
        _sailsMaterial.SetFloat(ShaderCachedProperties._LocalTime, _localTime);
        float ampScale = WindStrength * VertexAnimAmpScale;
        _sailsMaterial.SetFloat(ShaderCachedProperties._FlutterScale, ampScale);
        float freqScale = VertexAnimFreqScale;
        _sailsMaterial.SetFloat(ShaderCachedProperties._FlutterFreqScale, freqScale);
    }

    /// <summary>
    /// The length of RaiseCurve is the time of its last key, or 0 when the curve had no keys at
    /// Start.
    /// </summary>
    private float GetCurveDuration()
    {
        if (_raiseCurvekeys == null || _raiseCurvekeys.Length == 0)
        {
            return 0;
        }
        else
        {
            return _raiseCurvekeys[_raiseCurvekeys.Length - 1].time;
        }
    }
}
