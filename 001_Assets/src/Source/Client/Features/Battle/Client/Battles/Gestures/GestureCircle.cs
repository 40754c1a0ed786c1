/*
 * Runs a shrinking-circle tap gesture: a pointer circle shrinks from startCircleSize toward zero
 * over the gesture time. A target ring, drawn with a copied hole material, marks the good and
 * perfect zones. Start reads the circle settings and builds the zones. Each frame, Update pushes
 * the ring colours into the material before the base update, and applyGestureView sizes the
 * pointer from elapsed time. Tap timing is derived from the pointer's current width, so zone
 * fractions and circle size share one scale.
 */
using UnityEngine;
using Core;
using Data;

namespace Game.Battle
{
	[ExecuteInEditMode]
	public class GestureCircle : GestureClick
	{
        [SerializeField]
        private Color _OuterCircleColor;
        
        [SerializeField]
        private Color _InnerCircleColor;
        
        [SerializeField]
        private UnityEngine.UI.Image _Target;
        
        const float _minMaxRadiusCoef = 0.895f; // max scale ~2.23, 2 / 2.23 = .895

        /// <summary>
        /// Pointer widths at which the perfect zone begins and ends; -1 means no perfect zone has
        /// been set up.
        /// </summary>
        private float perfectZoneStartSizeX = -1.0f;
        private float perfectZoneEndSizeX = -1.0f;

        public Vector2 startCircleSize;

        public Material _holeMaterial;


        public GestureCircle()
        {
        }

        void Start()
        {
            updateSettings("circle");
            setupZones();
        }

        protected override float getCurrentTapTime()
        {
            // Maps the pointer width to a tap time. With startCircleSize.x at 400 and a width of
            // 200, this gives 200 * 0.895 / 400 = 0.4475, and a full-size pointer gives 0.895.
            return pointer.sizeDelta.x * _minMaxRadiusCoef / startCircleSize.x;
        }

        protected override float getSavedTapTime(int i)
        {
            // Saved tap times are returned inverted, so a stored 0.3 comes back as 0.7; a zero or
            // negative gesture time returns 0.
            if (_gestureTime > 0)
            {
                return 1.0f - _tapTime[i];
            }
            else
            {
                return 0.0f;
            }
        }
        
        protected override void Update()
        {
            // With ExecuteInEditMode this also runs in the editor, so colour changes show on the
            // material outside play mode.
            _Target.material.SetColor(ShaderCachedProperties._OuterCircleColor, _OuterCircleColor);
            _Target.material.SetColor(ShaderCachedProperties._InnerCircleColor, _InnerCircleColor);
            base.Update();
        }
        
        protected override void applyGestureView()
        {
            var curSize = pointer.sizeDelta;

            // Progress is raised to at least the first power, so a larger accelerationPow makes
            // the shrink start slow and finish fast. Elapsed 0.5 of a 1-second gesture with power
            // 2 gives 0.25, leaving the circle at 75% of its start size; Lerp clamps anything past
            // the end to zero.
            float sizeCompleteT = Mathf.Pow(timeSinceGestureStart / _gestureTime, Mathf.Max(accelerationPow, 1));
            curSize = Vector2.Lerp(startCircleSize, Vector2.zero, sizeCompleteT);

            // While a tutorial forbids failing, the circle stops at the perfect zone start width,
            // with both axes taking that width. On first reaching it, the animator is disabled and
            // the gesture is marked paused. With no perfect zone, the -1 floor has no effect.
            if (_gestureManager.tutorialLockGestureFail)
            {   
                float x = Mathf.Max(curSize.x, perfectZoneStartSizeX);
                
                curSize = new Vector2(x,x);
                
                if (x == perfectZoneStartSizeX && !_gestureIsPaused)
                {
                    _animator.enabled = false;
                    _gestureIsPaused = true;
                    
                }
            }
            
            pointer.sizeDelta = curSize;
        }

        /// <summary>
        /// Also runnable from the inspector menu. Sizes the target and builds the shader radii from
        /// the zone fractions: a fraction f maps to the width startCircleSize * (1 - f), and -1
        /// skips a zone. With start width 400, perfect 0.6 to 0.8 and good 0.3 to 0.9, the perfect
        /// widths are 160 and 80, the target becomes 280 wide, and the radii relative to it are
        /// about 0.57, 0.29 and a good inner radius of 40/280, about 0.14.
        /// </summary>
        [ContextMenu("Setup Zones")]
        protected override void setupZones()
        {
            for (int i = 0; i < this.successZones.Length; ++i)
            {
                float perfectMaxRadiusEnd = 0.0f;
                float perfectMaxRadius = 0.0f;

                float goodMaxRadiusEnd = 0.0f;
                float goodMaxRadius = 0.0f;

                if (successZones[i].perfectStart != -1.0f)
                {
                    Vector2 maxCircle = new Vector2(0.0f, 0.0f);
                    maxCircle.x = startCircleSize.x * (1.0f - successZones[i].perfectStart);
                    maxCircle.y = startCircleSize.y * (1.0f - successZones[i].perfectStart);
                    
                    perfectZoneStartSizeX = maxCircle.x;
                    
                    _Target.GetComponent<RectTransform>().sizeDelta = maxCircle;
                    
                    perfectZoneEndSizeX = startCircleSize.x * (1.0f - successZones[i].perfectEnd);
                    
                    // Takes effect only when there is no good zone; the target then keeps the
                    // perfect zone's size, and the ring's inner edge is the perfect end relative
                    // to that size.
                    goodMaxRadiusEnd = perfectZoneEndSizeX / perfectZoneStartSizeX;
                }
                
                if (successZones[i].goodStart != -1.0f)
                {
                    Vector2 maxCircle = new Vector2(0.0f, 0.0f);
                    maxCircle.x = startCircleSize.x * (1.0f - successZones[i].goodStart);
                    maxCircle.y = startCircleSize.y * (1.0f - successZones[i].goodStart);
                    _Target.GetComponent<RectTransform>().sizeDelta = maxCircle;
                    
                    float goodZoneEnd = startCircleSize.x * (1.0f - successZones[i].goodEnd);
                
                    // The perfect widths are fields, so they keep values from earlier iterations
                    // or calls; a missing perfect zone passes -1 through to the shader.
                    if (perfectZoneStartSizeX != -1.0f)
                    {
                        perfectMaxRadius = (perfectZoneStartSizeX) / maxCircle.x;
                    }
                    else
                    {
                        perfectMaxRadius = perfectZoneStartSizeX;
                    }
                    
                    if (perfectZoneEndSizeX != -1.0f)
                    {
                        perfectMaxRadiusEnd = perfectZoneEndSizeX / maxCircle.x;
                    }
                    else
                    {
                        perfectMaxRadiusEnd = perfectZoneEndSizeX;
                    }
                    
                    goodMaxRadiusEnd = goodZoneEnd / maxCircle.x;
                }

                // Each pass makes and assigns a fresh copy of _holeMaterial, so the radii from the
                // last zone are the ones that remain.
                _Target.material = Instantiate(_holeMaterial);
                
                _Target.material.SetFloat(ShaderCachedProperties._InnerRadius1, goodMaxRadiusEnd);
                
                _Target.material.SetFloat(ShaderCachedProperties._ExternalRadius1, 1);

                _Target.material.SetFloat(ShaderCachedProperties._InnerRadius2, perfectMaxRadiusEnd);
            
                _Target.material.SetFloat(ShaderCachedProperties._ExternalRadius2, perfectMaxRadius);
            }
        }

        void OnDestroy()
        {
            // A material is destroyed only when it has a main texture, and allowDestroyingAssets
            // is true here.
            if (_Target.material != null && _Target.material.mainTexture != null)
            {
                DestroyImmediate(_Target.material, true);
            }
        }
	}
}
