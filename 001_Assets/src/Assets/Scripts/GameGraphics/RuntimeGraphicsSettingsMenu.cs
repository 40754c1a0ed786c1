/*
 * Shows an on-screen FPS readout and a debug window for changing graphics options while the game
 * runs. Update averages the frame rate over updateInterval seconds and picks a text color. OnGUI
 * draws a toggle button carrying that text and, while enabled, a scaled window. The window offers
 * pause and canvas toggles, then a tab chooser; each tab writes values straight into the runtime
 * graphics settings data or into the main camera's culling mask.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class RuntimeGraphicsSettingsMenu : MonoBehaviour
{
    private enum Tab
    {
        General,
        ImageEffects,
        Ocean,
        Character,
        Camera,
    }

    private StringBuilder _stringBuilder = new StringBuilder();

    public float updateInterval = 0.5F;
    private string _currentFps;
    private Color _textColor;

    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval

    private bool _enabled;
    private bool _guiEnabled = true;
    private Rect _windowRect = new Rect(100, 100, 100, 100);
    public Vector2 WindowPos = new Vector2(100, 100);
    public float Scale = 1.5f;

    private Vector2 _scroll;

    private GameGraphics.IRuntimeGraphicsSettings _graphicsSettings;

    private bool _isOceanReflectionLayerMaskExpanded;
    private bool _isMainCameraCullingMaskExpanded;
    private bool _isPaused;

    private Tab _currentTab;

    void Start()
    {
        Destroy(gameObject);
    }

    void Update()
    {
        // timeleft starts at 0, so the very first frame reports a one-frame average before regular
        // intervals begin.
        timeleft -= Time.deltaTime;
        // Each frame adds its instantaneous rate scaled by timeScale, and the report divides by
        // the frame count. Three frames of 0.02 seconds at timeScale 1 add up to 150, average 50,
        // and show FPS: 50.00 ms: 20.00 in green.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            var fps = accum / frames;
            _currentFps = string.Format("FPS: {0:F2} ms: {1:F2}", fps, 1000f / fps);

            // The text is red under 10 FPS, yellow under 30, and green otherwise.
            if (fps < 10)
            {
                _textColor = Color.red;
            }
            else if (fps < 30)
            {
                _textColor = Color.yellow;
            }
            else
            {
                _textColor = Color.green;
            }
            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }

        _stringBuilder.Remove(0, _stringBuilder.Length);
        _stringBuilder.AppendLine(_currentFps);
    }

    void OnGUI()
    {
        string enabledText = "{0} {1}";
        var col = GUI.color;
        GUI.color = _textColor;
        // The button's label carries the latest FPS text and is drawn in its color. GUI.color is
        // then restored so the rest of the GUI is not tinted.
        if (GUI.Button(new Rect(300, 0, 200, 50), string.Format(enabledText, _enabled ? "Disable" : "Enable", _currentFps)))
        {
            _enabled = !_enabled;
        }
        GUI.color = col;

        if (_enabled)
        {
            GUI.matrix = Matrix4x4.Scale(new Vector3(Scale, Scale, Scale));

            // Window sizes are divided by Scale because the GUI matrix multiplies them back, so
            // the window spans from WindowPos to the screen's right and bottom edges. On a
            // 1920-wide screen with WindowPos.x 100 and Scale 1.5 the width is 1213.33, drawn as
            // 1820.
            _windowRect.position = WindowPos / Scale;
            _windowRect.width = (Screen.width - WindowPos.x) / Scale;
            _windowRect.height = (Screen.height - WindowPos.y) / Scale;
            GUI.Window(0, _windowRect, DrawWindow, "Graphics Settings");
        }
    }

    private void DrawWindow(int id)
    {
        // The scroll view is sized to the window minus the skin's window borders, so the content
        // scrolls inside the frame.
        _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.Width(_windowRect.width
            - GUI.skin.window.border.right - GUI.skin.window.border.left),
            GUILayout.Height(_windowRect.height
                             - GUI.skin.window.border.top - GUI.skin.window.border.bottom));

        GUILayout.BeginHorizontal();
        _isPaused = GUILayout.Toggle(_isPaused, "Pause");

        // timeScale is rewritten on every GUI pass while the window is open, so it holds 0 or 1
        // according to the toggle whatever other scripts set.
        if (_isPaused)
        {
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = 1f;
        }

        var guiEnabled = GUILayout.Toggle(_guiEnabled, "GUI");

        // Canvases are searched only when the toggle changes, so canvases created afterwards keep
        // their own enabled state.
        if (guiEnabled != _guiEnabled)
        {
            _guiEnabled = guiEnabled;

            var canvases = FindObjectsOfType<Canvas>();

            foreach (var canvas in canvases)
            {
                canvas.enabled = _guiEnabled;
            }
        }

        GUILayout.EndHorizontal();

        // Five columns, one per Tab member, so all tabs fit in one row.
        _currentTab = GUILayoutEnum("Curren Tab", _currentTab, (int)Tab.Camera + 1);

        switch (_currentTab)
        {
            case Tab.General:
                DrawGeneral();
                break;
            case Tab.ImageEffects:
                DrawImageEffects();
                break;
            case Tab.Ocean:
                DrawOcean();
                break;
            case Tab.Character:
                DrawCharacter();
                break;
            case Tab.Camera:
                DrawCamera();
                break;
        }

        GUILayout.EndScrollView();
    }

    private void DrawGeneral()
    {
        // ANTI ALIASING level
        _graphicsSettings.graphicsSettings.GeneralAntiAliasing =
            GUILayoutEnum("Antialiasing", _graphicsSettings.graphicsSettings.GeneralAntiAliasing, 4);

        // DOWNSAMPLE level
        _graphicsSettings.graphicsSettings.GeneralDownsample =
            GUILayoutEnum("General Downsample", _graphicsSettings.graphicsSettings.GeneralDownsample, 4);

        // FPS level
        var newFps = _graphicsSettings.graphicsSettings.GeneralTargetFps;
        newFps = GUILayoutEnum("Target Frame Rate", _graphicsSettings.graphicsSettings.GeneralTargetFps, 4);
        // targetFrameRate takes the enum's numeric value, and only when the selection changed, so
        // it is not reassigned on every GUI pass.
        if (newFps != _graphicsSettings.graphicsSettings.GeneralTargetFps)
        {
            _graphicsSettings.graphicsSettings.GeneralTargetFps = newFps;
            Application.targetFrameRate = (int)newFps;
        }
    }

    private void DrawImageEffects()
    {
        // Bloom
        _graphicsSettings.graphicsSettings.BloomEnabled = GUILayout.Toggle(_graphicsSettings.graphicsSettings.BloomEnabled, "Bloom Enabled");

        // Color Grading
        _graphicsSettings.graphicsSettings.ColorGradingEnabled = GUILayout.Toggle(_graphicsSettings.graphicsSettings.ColorGradingEnabled, "Color Grading Enabled");

        // Dirty Lense
        _graphicsSettings.graphicsSettings.DirtyLenseEnabled = GUILayout.Toggle(_graphicsSettings.graphicsSettings.DirtyLenseEnabled, "Dirty Lense Enabled");

        // DOF
        _graphicsSettings.graphicsSettings.DoFEnabled = GUILayout.Toggle(_graphicsSettings.graphicsSettings.DoFEnabled, "DOF Enabled"); ;
        _graphicsSettings.graphicsSettings.DoFENearMiddleBlurEnabled =
            GUILayout.Toggle(_graphicsSettings.graphicsSettings.DoFENearMiddleBlurEnabled, "DOF Near Middle Blur Enabled");

        // Image Effects
        _graphicsSettings.graphicsSettings.ImageEffectsBlurFilter = GUILayoutEnum("Image Effects Blur Filter",
                _graphicsSettings.graphicsSettings.ImageEffectsBlurFilter, 4);
        _graphicsSettings.graphicsSettings.ImageEffectsDownsample =
                GUILayoutEnum("Image Effects Downsample", _graphicsSettings.graphicsSettings.ImageEffectsDownsample, 4);
    }

    private void DrawOcean()
    {
        // Ocean Layer
        _graphicsSettings.graphicsSettings.OceanReflectionLayerMask =
            GUILayoutLayerMask(_graphicsSettings.graphicsSettings.OceanReflectionLayerMask,
            "Ocean Reflection Layer Mask", ref _isOceanReflectionLayerMaskExpanded);

        // Ocean RT Size
        _graphicsSettings.graphicsSettings.OceanRTSize = GUILayoutEnum("Ocean RT Size", _graphicsSettings.graphicsSettings.OceanRTSize, 4);

        // Ocean Reflections Override
        _graphicsSettings.graphicsSettings.OceanReflectionOverride = GUILayout.Toggle(_graphicsSettings.graphicsSettings.OceanReflectionOverride, "Ocean Reflections Override");
    }

    private void DrawCharacter()
    {

    }

    private void DrawCamera()
    {
        var imageEffects = FindObjectOfType<ImageEffects>();

        // camera culling mask
        if (imageEffects != null)
        {
            // The culling mask is written back on each draw of this tab while an ImageEffects
            // exists; without one the tab shows nothing.
            imageEffects.MainCamera.cullingMask =
                GUILayoutLayerMask(imageEffects.MainCamera.cullingMask,
                    "Main Camera Culling Mask", ref _isMainCameraCullingMaskExpanded);
        }
    }

    /// <summary>
    /// Draws a label and a selection grid of all names of enum T in xCount columns, and returns the
    /// chosen member parsed from its name. If the current value has no matching name, the first
    /// name is highlighted.
    /// </summary>
    private T GUILayoutEnum<T>(string label, T selected, int xCount) where T : IConvertible, IFormattable, IComparable
    {
        var names = Enum.GetNames(typeof(T));
        var selectedIndex = 0;
        var selectedString = Enum.GetName(typeof(T), selected);

        for (var i = 0; i < names.Length; i++)
        {
            if (selectedString == names[i])
            {
                selectedIndex = i;
                break;
            }
        }

        GUILayout.Label(label);
        selectedIndex = GUILayout.SelectionGrid(selectedIndex, names, xCount, GUILayout.MaxWidth(380f));

        return (T)Enum.Parse(typeof(T), names[selectedIndex]);
    }

    /// <summary>
    /// Shows a collapsible list of toggles, one per named layer among Unity's 32, each bound to
    /// that layer's bit in the mask. When collapsed, the mask comes back unchanged. When expanded,
    /// toggling layer 5 sets or clears the value 32 and leaves the bits of unnamed layers as they
    /// were.
    /// </summary>
    private int GUILayoutLayerMask(int selected, string label, ref bool expanded)
    {
        expanded = GUILayout.Toggle(expanded, string.Format("({0}) {1}", (expanded ? "Hide" : "Show"), label));

        var selectedMask = selected;

        if (expanded)
        {
            var layers = new Dictionary<int, string>();
            for (var i = 0; i < 32; ++i)
            {
                var layerName = LayerMask.LayerToName(i);
                if (!string.IsNullOrEmpty(layerName))
                {
                    layers.Add(i, layerName);
                }
            }

            foreach (var kvp in layers)
            {
                var layerMask = 1 << kvp.Key;
                var isLayerEnabled = (selected & layerMask) != 0;
                GUILayout.BeginHorizontal();
                GUILayout.Space(20f);
                isLayerEnabled = GUILayout.Toggle(isLayerEnabled, kvp.Value);
                GUILayout.EndHorizontal();
                if (isLayerEnabled)
                {
                    selectedMask |= layerMask;
                }
                else
                {
                    selectedMask &= ~layerMask;
                }
            }
        }

        return selectedMask;
    }
}
