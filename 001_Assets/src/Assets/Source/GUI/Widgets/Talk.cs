/*
 * Modal dialogue box for story talk. show loads a hero model into the camera's actor slot for the
 * speaker's side, places and mirrors the box to the left or right, and reveals the text letter by
 * letter through iTween. Each frame, Update follows the hero's head on screen and handles clicks
 * or key presses: the first press finishes the reveal, the next one closes the box, and two
 * presses within half a second skip the whole conversation. The last press time is kept in the
 * global buffer rather than in this object. Closing destroys the loaded hero.
 */
using System;
using Core;
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI {
  public class Talk : GUIDialog {
    private const string LogTag = "Talk";

    public Action onSkipped;
    public Action onSkippedAll;

    public Text textObj;
    public float showTextSpeed;
    public Vector2 leftPosition;
    public Vector2 leftOffset;
    public Vector2 rightPosition;
    public Vector2 rightOffset;

    public HorizontalLayoutGroup layout;

    private string _textToShow;
    private GameObject _currentHero;
    private Transform _heroHead;

    private bool _isPlayer;
    private bool _isAnimateStopped;

    private RectTransform _rectTransform {
      get {
        if (__rectTransform == null) {
          __rectTransform = GetComponent<RectTransform>();
        }
        return __rectTransform;
      }
    }

    private RectTransform _parentCanvasRT {
      get {
        if (__parentCanvasRT == null) {
          var parentCanvas = transform.GetComponentInParent<Canvas>();
          if (parentCanvas != null) {
            __parentCanvasRT = parentCanvas.GetComponent<RectTransform>();
          }
        }
        return __parentCanvasRT;
      }
    }
    
    private RectTransform __rectTransform;
    private RectTransform __parentCanvasRT;

    private LazyInjection<IGlobalBuffer> _globalBuffer = new LazyInjection<IGlobalBuffer> ();
    private LazyInjection<ILog> _log = new LazyInjection<ILog>();

    public override UIMode uiMode {
      get { return UIMode.Dialog; }
    }

    protected override bool _allowAnimation {
      get { return false; }
    }

    private readonly BlurSettings _currentBlurSettings = new BlurSettings(0.14f, 0.7f);
    public override BlurSettings blurSettings { get { return _currentBlurSettings; } }
    
    /// <summary>
    /// showTalkHero needs _isPlayer already set, because it picks "Actor_1" for the player and
    /// "Actor_2" otherwise; the fixed left or right position holds only until updateTalkPosition
    /// finds a head to follow.
    /// </summary>
    public virtual void show(bool isPlayer, bool isNeutral, string animation, string heroId, string text) {
      base.show();

      isModal = true;
      _isPlayer = isPlayer;
      _textToShow = text;

      showTalkHero(heroId, animation);

      _rectTransform.anchoredPosition = _isPlayer ? leftPosition : rightPosition;
      layout.childAlignment = _isPlayer ? TextAnchor.UpperLeft : TextAnchor.UpperRight;

      var euler = layout.transform.localEulerAngles;
      // The non-player side turns the layout 180 degrees around y, and the same angles are written
      // to textObj.
      euler.y = _isPlayer ? 0 : 180;
      layout.transform.localEulerAngles = euler;
      textObj.transform.localEulerAngles = euler;

      updateTalkPosition();
      animateText();
    }

    void Update() {
      if (Input.GetMouseButtonDown(0) || Input.anyKeyDown) {
        var lastSkipClick = _globalBuffer.instance.getDataOfType<System.Object>(GlobalBufferType.LastTimeTalkSkipClick);
        // Example: presses at unscaled times 10.0 and 10.3 differ by 0.3, which is under 0.5, so
        // the second press fires onSkippedAll once, clears it and closes the box.
        if ((lastSkipClick != null) && (Mathf.Abs(Time.unscaledTime - (float)lastSkipClick) < 0.5f)) {
          if (onSkippedAll != null) {
            onSkippedAll();
            onSkippedAll = null;
          }
          close(true, false);
          return;
        }
        // The time is stamped before the single-press handling so the next press can be measured
        // against it.
        _globalBuffer.instance.setDataOfType(GlobalBufferType.LastTimeTalkSkipClick, Time.unscaledTime);

        // An iTween component still on the object means the reveal is running; the first press
        // shows the full text and raises onSkipped, and a later press closes the box.
        if ((gameObject.GetComponent<iTween>() != null) && (!_isAnimateStopped)) {
          iTween.Stop(gameObject);
          showText(_textToShow.Length);
          if (onSkipped != null) {
            onSkipped();
          }
          _isAnimateStopped = true;
        } else {
          close();
        }
      }

      updateTalkPosition();
    }

    private void animateText() {
      // A speed of zero shows the whole text at once instead of starting a tween.
      if (Mathf.Abs(showTextSpeed) < Mathf.Epsilon) {
        showText(_textToShow.Length);
      } else {
        // iTween calls showText by name with the running character count, from 0 up to the text
        // length at a linear rate, ignoring time scale.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", _textToShow.Length, "speed", showTextSpeed, "easetype", iTween.EaseType.linear, "onupdate", "showText", "ignoretimescale", true));
      }
    }

    private void showText(int charCount) {
      textObj.text = _textToShow.Substring(0, charCount);
    }

    private void updateTalkPosition() {
      if ((_currentHero != null) && (_heroHead != null) && (_parentCanvasRT != null)) {
        var camera = CameraHelper.getMainCamera();
        if (camera != null) {
          var viewPort = camera.WorldToViewportPoint(_heroHead.position);
          var offset = _isPlayer ? leftOffset : rightOffset;
          // Example: a head at viewport (0.3, 0.8) on a 1920x1080 canvas with offset (50, 20)
          // gives the anchored position (626, 884).
          var uiPosition = new Vector3(_parentCanvasRT.sizeDelta.x * viewPort.x + offset.x, _parentCanvasRT.sizeDelta.y * viewPort.y + offset.y, 0);
          _rectTransform.anchoredPosition = uiPosition;
        } else {
          _log.instance.LogError(LogTag, "There are no main camera (updateTalkPosition)");
        }
      }
    }

    private void showTalkHero(string heroId, string animationName) {
      var camera = CameraHelper.getMainCamera();
      if (camera == null) {
        _log.instance.LogError(LogTag, "There are no main camera (showTalkHero)");
        return;
      }

      // If the actor slot is not found under the camera, no hero is loaded and the box keeps its
      // fixed side position.
      var actorTransform = Platform.SceneUtils.findChildRecursive(camera.transform, _isPlayer ? "Actor_1" : "Actor_2");
      if (actorTransform != null) {
        var objFactory = TheGame.ioc.getClass<IResourcesObjectFactory>();
        _currentHero = objFactory.loadObject(ResourceType.Hero, heroId);
        _currentHero.transform.SetParent(actorTransform);
        _currentHero.transform.localPosition = Vector3.zero;
        _currentHero.transform.localEulerAngles = Vector3.zero;
        _currentHero.transform.localScale = Vector3.one;
        var heroController = _currentHero.GetComponent<HeroController>();
        _log.instance.Log(LogTag, string.Format("Animation name: {0}", animationName));

        heroController.playAnimation(animationName, HeroController.HeroType.Talk);
        heroController.setEnhance(0);
        // updateTalkPosition follows this "head" child; without it the box does not move.
        _heroHead = Platform.SceneUtils.findChildRecursive(_currentHero.transform, "head");
      }
    }

    protected override void closeImpl()
    {
      destroyHero();
    }

    private void destroyHero()
    {
      if (_currentHero != null)
      {
        Destroy(_currentHero.gameObject);
        // Clearing the head stops updateTalkPosition from tracking the destroyed model.
        _heroHead = null;
      }
    }
  }
}
