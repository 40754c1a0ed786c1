/*
 * While enabled, this component replaces the far depth-of-field values on the scene's ImageEffects
 * and/or the global fog density with the inspector values, and puts back saved originals when
 * disabled. Start turns the DoF override off when the current quality settings have
 * post-processing disabled. Update holds off until its second call. It then waits, retrying every
 * frame, until an ImageEffects instance exists if DoF is requested. After that, init snapshots the
 * current values and applies the overrides once. OnDisable restores them and clears _initialized,
 * so re-enabling applies the overrides again on a later Update.
 */
using Game;
using static Game.SceneObjects;
using GameGraphics;
using UnityEngine;

public class EnvironmentOverride : MonoBehaviour
{
  private static readonly string LogTag = "EnvironmentOverride";

  public bool dofOverride = false;
  public float dofFarStart = 0;
  public float dofFarEnd;
  public float dofFarMax;

  private float _originalFarStart;
  private float _originalFarEnd;
  private float _originalFarMax;


  [Space(10)]
  public bool fogOverride = false;
  public float fogDensity;

  private bool _originalFog;
  private float _originalFogDensity;

	
  private ImageEffects _imageEffects;
  private IQualityManager _qualityManager;
  private bool _initialized;
  private int framesCount = 0;
  
  private LazyInjection<ILog> _log = new LazyInjection<ILog>();

  private void Start()
  {
    _qualityManager = TheGame.ioc.getClass<IQualityManager>();

    if (_qualityManager != null && _qualityManager.settings != null && 
      _qualityManager.settings.CurrentSettings != null && !_qualityManager.settings.CurrentSettings.PostProcessEnabled)
    {
      // This runs before any Update, so a DoF override set in the inspector is never applied when
      // post-processing is off.
      dofOverride = false;
    }
  }

  private void init()
  {
    if (dofOverride && _imageEffects != null)
    {
      // Originals are captured right before overriding, so OnDisable restores whatever was active
      // when this component took over.
      _originalFarStart  = _imageEffects.dof.farStart;
      _originalFarEnd    = _imageEffects.dof.farEnd;
      _originalFarMax    = _imageEffects.dof.farMaxCoC;
      toggleDoF(true);
    }

    if (fogOverride)
    {
      _originalFog = RenderSettings.fog;
      _originalFogDensity = RenderSettings.fogDensity;
      toggleFog(true);
    }
  }

  void Update()
  {
    framesCount ++;
    // The first call leaves the count at 1 and returns; work begins on the second call.
    if (framesCount < 2) return;

    if (_initialized)
    {
      return;
    }

    if (dofOverride)
    {
      _imageEffects = SceneObjectInstance<ImageEffects>.instance;
      // Returning without setting _initialized makes the lookup repeat on every later frame until
      // the instance appears.
      if (!_imageEffects) return;
    }

    // With neither override requested, _initialized stays false, so OnDisable also does nothing.
    if (!dofOverride && !fogOverride) return;

    
    // Set before init so the snapshot-and-apply step runs only once per enabled period.
    _initialized = true;
    init();
  }

  private void OnEnable()
  {

  }
  
  private void OnDisable()
  {
    if (!_initialized) return;

    // toggleDoF returns early when no ImageEffects was stored.
    toggleDoF(false);
    if (fogOverride) toggleFog(false);
    _initialized = false;
  }

  private void toggleDoF(bool overrided)
  {
    var imageEffects = _imageEffects;
    if (imageEffects == null) return;

    // The settings are read into a local, edited, and assigned back to imageEffects.dof at the
    // end.
    var dof = imageEffects.dof;
    if (overrided)
    {
      dof.farStart = dofFarStart;
      dof.farEnd   = dofFarEnd;
      dof.farMaxCoC = dofFarMax;
      _log.instance.Log(LogLevels.Debug, LogTag, "DoF - Overrided");
    }
    else
    {
      dof.farStart = _originalFarStart;
      dof.farEnd = _originalFarEnd;
      dof.farMaxCoC = _originalFarMax;
      _log.instance.Log(LogLevels.Debug, LogTag, "DoF - Original");
    }
    imageEffects.dof = dof;

  }

  private void toggleFog(bool overrided)
  {
    if (overrided)
    {
      // Fog is switched on only if it was off; the density is replaced either way.
      if (!_originalFog) RenderSettings.fog = true;
      RenderSettings.fogDensity = fogDensity;
      _log.instance.Log(LogLevels.Debug, LogTag, "Fog - Overrided");
    }
    else
    {
      RenderSettings.fog = _originalFog;
      RenderSettings.fogDensity = _originalFogDensity;
      _log.instance.Log(LogLevels.Debug, LogTag, "Fog - Original");
    }
  }

}
