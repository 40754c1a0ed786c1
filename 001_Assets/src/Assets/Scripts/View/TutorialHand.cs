/*
 * Shows an animated tutorial hand anchored within its parent and drives the hand animator through
 * boolean states named after HandAnimation values. A show call made before the view is ready
 * stores the state name, which Start and OnEnable then apply. Inside a RectMask2D, Update swaps to
 * a swipe animation and moves the hand when it is clipped, and restores the original state once it
 * is visible again. Registration with TutorialObjectHelper follows the same priority pattern as
 * the other tutorial objects.
 */
using System;
using DarkTonic.MasterAudio;
using Data;
using Game;
using Game.Battle;
using Platform;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI
{
  public partial class TutorialHand : GUIView, ITutorialObject
  {
    public enum AnchorsPosition
    {
      Center,
      Top,
      Bottom,
      Left,
      Right,
      Auto
    }
    
    public enum HandAnimation
    {
      Click,
      LongClick,
      SwipeLeft,
      SwipeRight,
      SwipeUp,
      SwipeDown,
      Filling,
      DoubleClick,
      Circle,
      ClickFree,
      CircleFree,
    }
    
    [SerializeField] private Animator handAnimator;

    public RectTransform handFrame;

    private string _stateName;
    private Canvas __rootCanvas;
    private RectTransform _maskRectTransform;
    
    private string _replaceStateName = null;
    private Vector3 _handDefaultPosition;

    public int objectPriority { get; set; }

    /// <summary>
    /// Looks up the root canvas lazily on first use and caches it.
    /// </summary>
    private Canvas _rootCanvas
    {
      get
      {
        if (__rootCanvas == null)
        {
          __rootCanvas = SceneUtils.findRoot<Canvas>(gameObject);
        }
        return __rootCanvas;
      }
    }
    
    protected override void Awake()
    {
      base.Awake();
      // Stores the child's starting position so OnDisable can put the hand back after an animation
      // has moved it.
      _handDefaultPosition = transform.GetChild(0).localPosition;
    }

    protected override void Start()
    {
      base.Start();
      if (!string.IsNullOrEmpty(_stateName))
      {
        handAnimator.SetBool(_stateName, true);
      }
      var mask = GetComponentInParent<RectMask2D>();
      // A null mask switches off the clipping logic in Update.
      _maskRectTransform = mask == null ? null : mask.rectTransform;
      TutorialObjectHelper.updateTutorialObjects(this);
    }

    private void OnEnable()
    { 
      if (isReady && !string.IsNullOrEmpty(_stateName))
      {
        handAnimator.SetBool(_stateName, true);
      }
      _replaceStateName = null;
      // These two steps cancel out, so the position is written twice and ends unchanged.
      transform.localPosition += Vector3.one;
      transform.localPosition -= Vector3.one;
    }

    private void OnDisable()
    { 
      transform.GetChild(0).localPosition = _handDefaultPosition;
      Image[] allMyChildren = GetComponentsInChildren<Image>();
      foreach (Image child in allMyChildren)
      {
        // Resets every child image's tint to white.
        child.color = Color.white;
      }
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      objectPriority = -1;
      TutorialObjectHelper.updateTutorialObjects(this);
    }

    private void Update()
    {
      if (_maskRectTransform == null || !handAnimator.isInitialized)
        return;
      Vector2 maskFramePosition;
      var clippedVector = getClippedVector(_maskRectTransform, out maskFramePosition);
      // A zero vector means the hand lies inside the mask, so any swipe replacement is undone.
      if (clippedVector == Vector2.zero)
      {
        restoreAnimationAndPosition();
        return;
      }
      var replaceAnimation = getReplaceAnimationAndPosition(clippedVector, ref maskFramePosition);
      replaceAnimationOnce(replaceAnimation);
      // maskFramePosition is in the mask's local space and is converted to world space here.
      transform.position = _maskRectTransform.TransformPoint(maskFramePosition);
    }

    public void show(HandAnimation animation, AnchorsPosition position, Vector2 offset)
    {
      base.show();
      var anchors = new Vector2();
      // Left and Right set x to 0 or 1, and Top and Bottom set y to 1 or 0. All other cases,
      // including Center and Auto, use 0.5, so Top gives (0.5, 1).
      anchors.x = position == AnchorsPosition.Left ? 0f
        : position == AnchorsPosition.Right ? 1f : 0.5f;
      anchors.y = position == AnchorsPosition.Top ? 1f
        : position == AnchorsPosition.Bottom ? 0f : 0.5f;
      var myRect = GetComponent<RectTransform>();
      myRect.anchorMin = anchors;
      myRect.anchorMax = anchors;
      // Toggling the object runs OnDisable and OnEnable, which restore the child's position, reset
      // the colors, clear the swipe replacement and reapply the stored state when ready.
      myRect.gameObject.SetActive(false);
      myRect.anchoredPosition = offset;
      myRect.gameObject.SetActive(true);
      // Circle, CircleFree and ClickFree all play as Click.
      animation = animation == HandAnimation.Circle 
      || animation == HandAnimation.CircleFree 
      || animation == HandAnimation.ClickFree ? HandAnimation.Click : animation;
      if (!isReady)
      {
        _stateName = animation.ToString();
      }
      else
      {
        handAnimator.SetBool(animation.ToString(), true);
      }
    }

    public void show(ISpecialGesture gesture, AnchorsPosition position, Vector2 offset)
    {
      base.show();
      // The gesture's RectTransform name must exactly match a HandAnimation name, or Enum.Parse
      // throws.
      if(gesture != null)
        show((HandAnimation) Enum.Parse(typeof(HandAnimation), gesture.gestureRectTransform.name), position, offset);
    }

    /// <summary>
    /// Returns −1 below min, 1 above max and 0 inside. For example, min 0, max 10 and value 12 give
    /// 1.
    /// </summary>
    private float compareContains(float min, float max, float value)
    {
      if (min > value)
      {
        return -1;
      }
      return max < value ? 1 : 0;
    }
    
    /// <summary>
    /// Vertical clipping is checked first. Positive y moves the hand down 40 with SwipeDown,
    /// negative y moves it up 440 with SwipeUp, positive x moves it left 440 with SwipeLeft, and
    /// anything else moves it right 200 with SwipeRight.
    /// </summary>
    private HandAnimation getReplaceAnimationAndPosition(Vector2 clippedVector, ref Vector2 maskFramePosition)
    {
      if (clippedVector.y > 0f)
      {
        maskFramePosition.Set(maskFramePosition.x, maskFramePosition.y - 40f);
        return HandAnimation.SwipeDown;
      }

      if (clippedVector.y < 0f)
      {
        maskFramePosition.Set(maskFramePosition.x, maskFramePosition.y + 440f);
        return HandAnimation.SwipeUp;
      }
      
      if (clippedVector.x > 0f)
      {
        maskFramePosition.Set(maskFramePosition.x - 440f, maskFramePosition.y);
        return HandAnimation.SwipeLeft;
      }
      
      maskFramePosition.Set(maskFramePosition.x + 200f, maskFramePosition.y);
      return HandAnimation.SwipeRight;
    }
    
    /// <summary>
    /// Acts only while a replacement is active. It resets the local position, switches back to the
    /// original state and clears the marker.
    /// </summary>
    private void restoreAnimationAndPosition()
    {
      if (_replaceStateName == null)
        return;
      transform.localPosition = Vector3.zero;
      handAnimator.SetBool(_replaceStateName, false);
      handAnimator.SetBool(_stateName, true);
      _replaceStateName = null;
    }
    
    /// <summary>
    /// The first clipped frame picks the replacement. Later clipped frames keep it even if the
    /// clipping direction changes, until the hand is visible again.
    /// </summary>
    private void replaceAnimationOnce(HandAnimation animation)
    {
      if (_replaceStateName != null)
        return;
      _replaceStateName = animation.ToString();
      handAnimator.SetBool(_replaceStateName, true);
      handAnimator.SetBool(_stateName, false);
    }

    GameObject ITutorialObject.gameObject => gameObject;
  }
}
