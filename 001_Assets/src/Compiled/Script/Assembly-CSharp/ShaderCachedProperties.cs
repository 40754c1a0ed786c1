/*
 * Precomputes integer IDs for shader property names, grouped under comments by the shaders and
 * scripts that use them, so callers can pass an int to material and global shader setters instead
 * of a string. Every field initializer calls Shader.PropertyToID, which returns the same ID for
 * the same name throughout a run, so a value read here can be reused freely.
 * VertexAnimationController, for one, passes _Wind and _FlutterFreqScale straight to
 * Shader.SetGlobalColor and SetGlobalFloat.
 */
using UnityEngine;

/// <summary>
/// There is no setup method: the first access to any member runs all the field initializers in
/// declaration order. Only the string passed to PropertyToID decides which property an ID
/// addresses, and the field name plays no part, so renaming a field is harmless while editing a
/// string retargets every caller.
/// </summary>
public static class ShaderCachedProperties {
	// Misc
    public static int _Saturation = Shader.PropertyToID("_Saturation");
    public static int _StaminaAmount = Shader.PropertyToID("_StaminaAmount");
    public static int _BlendColor = Shader.PropertyToID("_BlendColor");
    public static int _StrokeColor = Shader.PropertyToID("_StrokeColor");
    public static int _ShieldColor = Shader.PropertyToID("_ShieldColor");
    public static int _EncounterColor = Shader.PropertyToID("_EncounterColor");
    public static int _Color = Shader.PropertyToID("_Color");
    public static int _AvatarTex = Shader.PropertyToID("_AvatarTex");
    /// <summary>
    /// VertexAnimationController writes this as a global float every frame with its windFrequency
    /// value unscaled, so a shader reading this name gets the same frequency that advances the wind
    /// phases.
    /// </summary>
    public static int _FlutterFreqScale = Shader.PropertyToID("_FlutterFreqScale");
    public static int _Scale = Shader.PropertyToID("_Scale");
    /// <summary>
    /// The whole string, underscore and digit included, is the lookup key, so the shader must
    /// declare a property named exactly _AnimTex2_Speed for writes through this ID to reach it.
    /// </summary>
    public static int _AnimTex2_Speed = Shader.PropertyToID("_AnimTex2_Speed");

	// Script - PostProcess.cs
	public static int _TimeSinceStartup = Shader.PropertyToID("_TimeSinceStartup");
	/// <summary>
	/// This is a separate name from _TimeSinceStartup and so gets its own ID, which lets the two
	/// time values be set independently.
	/// </summary>
	public static int _UnscaledTime = Shader.PropertyToID("_UnscaledTime");
	
	// Script - RenderAs.cs
	public static int _DofLerpScale = Shader.PropertyToID("_DofLerpScale");
	public static int _DofLerpBias = Shader.PropertyToID("_DofLerpBias");
	public static int _DofEqWorld = Shader.PropertyToID("_DofEqWorld");
	public static int _DofRowDelta = Shader.PropertyToID("_DofRowDelta");
	public static int _DofEqFar = Shader.PropertyToID("_DofEqFar");
	
	// BlurThreshold - Shader Bloom
	public static int _BloomTreshold = Shader.PropertyToID("_BloomTreshold");
	/// <summary>
	/// Like the threshold entry above it, this ID depends on the exact spelling of its string.
	/// PropertyToID accepts any name, so a string that matches no shader property still returns an
	/// ID without error, and values set through it are not read by that shader.
	/// </summary>
	public static int _BloomIntensity = Shader.PropertyToID("_BloomIntensity");
	public static int _BloomTint = Shader.PropertyToID("_BloomTint");
	public static int _DirtyLensIntensity = Shader.PropertyToID("_DirtyLensIntensity");
	
	// SetupUber - PostProcess.cs
	public static int _ccRamp = Shader.PropertyToID("_ccRamp");
	public static int _UserLutParams = Shader.PropertyToID("_UserLutParams");
	public static int _UserLutTex = Shader.PropertyToID("_UserLutTex");

	// Color Correction
	public static int _WhiteBalance = Shader.PropertyToID("_WhiteBalance");
	public static int _Lift = Shader.PropertyToID("_Lift");
	public static int _Gamma = Shader.PropertyToID("_Gamma");
	public static int _Gain = Shader.PropertyToID("_Gain");
	public static int _ContrastGainGamma = Shader.PropertyToID("_ContrastGainGamma");
	public static int _Vibrance = Shader.PropertyToID("_Vibrance");
	public static int _HSV = Shader.PropertyToID("_HSV");
	public static int _ChannelMixerRed = Shader.PropertyToID("_ChannelMixerRed");
	public static int _ChannelMixerGreen = Shader.PropertyToID("_ChannelMixerGreen");
	public static int _ChannelMixerBlue = Shader.PropertyToID("_ChannelMixerBlue");
	public static int _CurveTex = Shader.PropertyToID("_CurveTex");

	// LUT - Shader PostProcessing
	public static int _LutTex = Shader.PropertyToID("_LutTex");
	public static int _LutParams = Shader.PropertyToID("_LutParams");

	// Kawase - Shader DownSample
	public static int _RefractionTex = Shader.PropertyToID("_RefractionTex");
	public static int _PixelOffset = Shader.PropertyToID("_PixelOffset");
	public static int _HalfPixelSize = Shader.PropertyToID("_HalfPixelSize");
	public static int _KawaseFilterIteration = Shader.PropertyToID("_KawaseFilterIteration");

	
	// Score - Bokeh - PostProcess.cs
	public static int[] _gWeight = new int[] {
		Shader.PropertyToID("_gWeight0"),
		Shader.PropertyToID("_gWeight1"),
		Shader.PropertyToID("_gWeight2"),
		Shader.PropertyToID("_gWeight3")
	};
	/// <summary>
	/// Like _gWeight above, this array holds four IDs for the names suffixed 0 to 3. Valid indices
	/// therefore run from 0 to 3 in both arrays, and an index of 4 throws IndexOutOfRangeException.
	/// </summary>
	public static int[] _gOffset = new int[] {
		Shader.PropertyToID("_gOffset0"),
		Shader.PropertyToID("_gOffset1"),
		Shader.PropertyToID("_gOffset2"),
		Shader.PropertyToID("_gOffset3")
	};

	
	// For _End.shader
    public static int _OuterCircleColor = Shader.PropertyToID("_OuterCircleColor");
    /// <summary>
    /// The digits 1 and 2 are part of the property names, giving two separate inner and outer
    /// radius pairs alongside the two circle colors.
    /// </summary>
    public static int _InnerCircleColor = Shader.PropertyToID("_InnerCircleColor");
    public static int _InnerRadius1 = Shader.PropertyToID("_InnerRadius1");
    public static int _ExternalRadius1 = Shader.PropertyToID("_ExternalRadius1");
    public static int _InnerRadius2 = Shader.PropertyToID("_InnerRadius2");
    public static int _ExternalRadius2 = Shader.PropertyToID("_ExternalRadius2");
	
	// For Streamer in 131
    public static int _BranchFlutterScale = Shader.PropertyToID("_BranchFlutterScale");
    public static int _EdgeFlutterScale = Shader.PropertyToID("_EdgeFlutterScale");
	public static int _ColorMask = Shader.PropertyToID("_ColorMask");
	public static int _LocalTime = Shader.PropertyToID("_LocalTime");
	
	// For CrystalFog_Fullscreen.shader
    public static int _FlutterScale = Shader.PropertyToID("_FlutterScale");
    public static int _VignetteRadius = Shader.PropertyToID("_VignetteRadius");
    public static int _FadeOut = Shader.PropertyToID("_FadeOut");
	
	// For ClownbossHP.shader
    public static int _HPAmount = Shader.PropertyToID("_HPAmount");
	
	// For AF_Side.shader
    public static int _SideColor = Shader.PropertyToID("_SideColor");
    public static int _MaskTex = Shader.PropertyToID("_MaskTex");
	
	// For AF_LightningField.shader
	public static int _LightningColor = Shader.PropertyToID("_LightningColor");
	
	// For AF_RefractionFlags.shader
	public static int _ReflectionTex = Shader.PropertyToID("_ReflectionTex");
	public static int _Cycle = Shader.PropertyToID("_Cycle");
	
	// For A131_Alpha_FireSwip.shader
	public static int _Wind = Shader.PropertyToID("_Wind");
	
	// For AF_ClownBoss_Blur_Local_Particle.shader
	public static int _HPColor = Shader.PropertyToID("_HPColor");
	
	// For AF_ClownBoss_Outline_Circle.shader
	public static int _Outline = Shader.PropertyToID("_Outline");
	
	// For AF_PieCharts.shader
	public static int _PieChartTex = Shader.PropertyToID("_PieChartTex");
	
	// For RefractionFlags_Lightning.shader
	public static int _SrcBlend = Shader.PropertyToID("_SrcBlend");
	public static int _DstBlend = Shader.PropertyToID("_DstBlend");
	public static int _ZWrite = Shader.PropertyToID("_ZWrite");
	
	// For AF_15_2_OutmostParticleFlame.shader
	public static int _SmoothnessTextureChannel = Shader.PropertyToID("_SmoothnessTextureChannel");
	/// <summary>
	/// IDs are assigned per name, not per shader, so these map and emission IDs address a property
	/// of the same name on any material, not only on the shader named in the group comment above.
	/// </summary>
	public static int _BumpMap = Shader.PropertyToID("_BumpMap");
	public static int _DetailNormalMap = Shader.PropertyToID("_DetailNormalMap");
	public static int _SpecGlossMap = Shader.PropertyToID("_SpecGlossMap");
	public static int _MetallicGlossMap = Shader.PropertyToID("_MetallicGlossMap");
	public static int _ParallaxMap = Shader.PropertyToID("_ParallaxMap");
	public static int _DetailAlbedoMap = Shader.PropertyToID("_DetailAlbedoMap");
	public static int _Emission = Shader.PropertyToID("_Emission");
	public static int _EmissionColor = Shader.PropertyToID("_EmissionColor");
	
	// For AF_RenderMode.surface.shader
	public static int _Mode = Shader.PropertyToID("_Mode");

	// For AF_Gradient_ColorMix.shader - Logo affect.
	public static int _GradientXFrom = Shader.PropertyToID("_GradientXFrom");
	/// <summary>
	/// The gradient endpoints are four separate IDs, X from and to and Y from and to, rather than
	/// one combined property.
	/// </summary>
	public static int _GradientXTo = Shader.PropertyToID("_GradientXTo");
	public static int _GradientYFrom = Shader.PropertyToID("_GradientYFrom");
	public static int _GradientYTo = Shader.PropertyToID("_GradientYTo");
}
