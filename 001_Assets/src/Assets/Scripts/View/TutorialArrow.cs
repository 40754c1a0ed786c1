/*
 * Places a tutorial arrow from a table of per-target placements, or records its current placement
 * into that table when editEnabled is set. Each frame, Update picks the entry named after the
 * parent or targetElem and appends a default entry when none matches. The arrow registers with
 * TutorialObjectHelper on Start and updates it again on destroy with priority −1.
 */
using System;
using Common;
using DarkTonic.MasterAudio;
using Data;
using Game.Inventory;
using StringInject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI
{
  /// <summary>
  /// One stored placement per target name. Anchors apply to both anchorMin and anchorMax, and
  /// rotation is the z angle.
  /// </summary>
  [Serializable]
  public class GUITutorialArrowSettings
  {
    public string name;
    public Vector2 anchors = new Vector2(0.5f, 1f);
    public Vector2 positionOffset;
    public float rotation = 0;
    public bool isCurved;
    public bool isArrowReflected;
  }

  public class TutorialArrow : GUIView, ITutorialObject
  {
    private const string CurvedName = "IsCurved";
    private const float ImagePosChange = -25f;

    [SerializeField] private Animator animator;

    public GUITutorialArrowSettings[] arrowSettings;
    public int priority;
    public string targetElem;
    public bool editEnabled;

    private RectTransform _objectRectTransform;

    public int objectPriority => priority;

    protected override void Start()
    {
      base.Start();
      GUIUtils.sort(GetComponent<Canvas>(), GUIConstant.Sorting.TutorialArrow);
      
      // Must be set before the direct Update call below, which reads it.
      _objectRectTransform = GetComponent<RectTransform>();
      
      TutorialObjectHelper.updateTutorialObjects(this);
      // Applies the placement at once instead of waiting for the first frame's Update.
      Update();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      // Priority −1 is what the helper sees on this last update.
      priority = -1;
      TutorialObjectHelper.updateTutorialObjects(this);
    }

    private void Update()
    {
      string parentName = transform.parent.name;
      // An entry matching the parent's name or targetElem wins, whichever Array.Find reaches
      // first.
      GUITutorialArrowSettings currentSetting = Array.Find(arrowSettings, 
        (setting) => setting.name == parentName || setting.name == targetElem);
      
      if (currentSetting == null)
      {
        currentSetting = new GUITutorialArrowSettings();
        currentSetting.name = targetElem;
        // The missing entry is appended to the array, so later frames find it instead of creating
        // another.
        Array.Resize(ref arrowSettings, arrowSettings.Length + 1);
        arrowSettings[arrowSettings.Length - 1] = currentSetting;
      }

      if (editEnabled)
      {
        currentSetting.rotation = _objectRectTransform.localEulerAngles.z;
        currentSetting.anchors = _objectRectTransform.anchorMin;
        currentSetting.anchors = _objectRectTransform.anchorMax;

        currentSetting.positionOffset = _objectRectTransform.anchoredPosition;
        currentSetting.isCurved = animator.GetBool(CurvedName);
        // The arrow counts as mirrored exactly when its y rotation reads 180.
        currentSetting.isArrowReflected = _objectRectTransform.localEulerAngles.y == 180;
      }
      else
      {
        _objectRectTransform.localEulerAngles =
          new Vector3(0, currentSetting.isArrowReflected ? 180 : 0, currentSetting.rotation);
        _objectRectTransform.anchorMin = currentSetting.anchors;
        _objectRectTransform.anchorMax = currentSetting.anchors;
        _objectRectTransform.anchoredPosition = currentSetting.positionOffset;
        animator.SetBool(CurvedName, currentSetting.isCurved);
      }
    }

    GameObject ITutorialObject.gameObject => gameObject;
  }
}
