/*
 * Countdown hint for reconnect or suspend messages, shown either pinned to the top of the screen
 * or centred with an image. show records the type and finish time and lays out the RectTransform.
 * innerShow then loads the localized format for that type and gives a GUI timer a formatter that
 * inserts the remaining time. Callers use the static canBeShown to check the active hint before
 * replacing it. hide clears the type and finish time so that a later check passes.
 */
using System;
using Common;
using Data;
using Game;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI {
  public class TimerHint : GUIView, IPointerClickHandler {
    [SerializeField]
    private Image _reconnectImage;

    [SerializeField]
    private Text _messageText;

    private string _messageFormat;
    private Position _position;
    private DateTime _finishDate;
    private string _type;

    public static readonly string Reconnect = "Reconnect";
    public static readonly string SuspendEnd = "suspend_end";
    
    private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
    private readonly LazyInjection<IPlatformStuff> _platform = new LazyInjection<IPlatformStuff>();

    public bool isReconnect { get { return _type == Reconnect; } }
    public bool isSuspendEnd { get { return _type == SuspendEnd; } }
    
    /// <summary>
    /// Returns the first TimerHint found by objectsFromAll, or null when there is none.
    /// </summary>
    public static TimerHint getInstance() {
      TimerHint[] timerHints = SceneUtils.objectsFromAll<TimerHint>();

      if (timerHints != null && timerHints.Length > 0) {
        return timerHints [0];
      }

      return null;
    }

    public static bool canBeShown(long secondsLeft, string type) {
      var timerHint = getInstance();
      // Returns false only when an active hint of a different type is counting down and the new
      // one would end later. Example: the current hint ends in 60 s and the new one asks for 120
      // s, so the result is false; asking for 30 s returns true.
      if (timerHint != null &&
        timerHint.gameObject.activeSelf &&
        timerHint._type != type && 
        timerHint._finishDate != DateTime.MinValue) {

        var futureFinishDate = timerHint._platform.instance.now.AddSeconds(secondsLeft);
        if (futureFinishDate > timerHint._finishDate) {
          return false;
        }
      }

      return true;
    }

    public void show(Position position, long secondsLeft, string type) {
      _position = position;
      _finishDate = _platform.instance.now.AddSeconds(secondsLeft);
      _type = type;
      if (position == Position.Center) {
        showCenter(secondsLeft);
      } else {
        showTop(secondsLeft);
      }
    }

    /// <summary>
    /// Resetting the finish date to DateTime.MinValue makes canBeShown ignore this hint.
    /// </summary>
    public override void hide() {
      base.hide();
      _type = null;
      _finishDate = DateTime.MinValue;
    }

    public enum Position {
      Top,
      Center
    }

    public void OnPointerClick(PointerEventData eventData) {
      // Only the centred hint can be dismissed with a click.
      if (_position == Position.Center) {
        hide();
      }
    }

    private void showTop(long secondsLeft) {

      var rectTransform = GetComponent<RectTransform>();
      rectTransform.pivot = new Vector2(0.5f, 1);
      rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0.5f, 1);
      // Pivot and anchors are both at top centre, so (0, 20) places the hint 20 units above the
      // top anchor point.
      rectTransform.anchoredPosition = new Vector2(0, 20);

      innerShow(false, secondsLeft);
    }

    private void showCenter(long secondsLeft) {
      var rectTransform = GetComponent<RectTransform>();
      rectTransform.pivot = new Vector2(0.5f, 0.5f);
      rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
      rectTransform.anchoredPosition = new Vector2(0, 0);

      innerShow(true, secondsLeft);
    }

    private void innerShow(bool showImage, long secondsLeft) {
      // The lower-cased type is the localization key; for example, "Reconnect" reads the key
      // "reconnect".
      _messageFormat = localization.localized(_type.ToLower(), _messageText);

      // suspend_end shows the localized text as it is; other types get a timer that writes the
      // remaining time into the message on each update.
      if (!isSuspendEnd) {
        _guiTimer.instance.createUpdateTimer(
            GUITimerSettings.fromDuration(_messageText, secondsLeft)
            .apply((span) => {
              var result = string.Format(_messageFormat, TimeFormatter.formatTimeLong(span));
              return result;
            })
          );
      } else {
        _messageText.text = _messageFormat;
      }

      _reconnectImage.gameObject.SetActive(showImage);

      show();
    }
  }
}
