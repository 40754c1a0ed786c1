/*
 * Icon that activates a tactic. show picks a sprite named after the icon and level from a sprite
 * array and fades the CanvasGroup in with iTween. Pressing the icon tints it grey; releasing it
 * raises onUseTactic with tacticId. The sprites load once from Resources unless setIconsCache
 * supplies an array first.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI {
  /// <summary>
  /// View объект для отображения иконок активации тактик, со встроенной анимацией проявления
  /// </summary>
  public class TacticIcon : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    public Image iconObject;
    public int tacticId;
    public bool interactable;
    public float showTime;
    public GameObject particlePrefab;
    public bool hideOnAwake = true;

    private const string IconPath = "GUI/Sprites/icon_tactics";
    private ParticleSystem _currentParticle;
    private Vector3 _defaultScale;

    /// <summary>
    /// Loaded lazily on the first lookup; an array passed to setIconsCache beforehand replaces this
    /// load.
    /// </summary>
    private Sprite[] _tacticSprites {
      get {
        if (__tacticSprites == null) {
          __tacticSprites = Resources.LoadAll<Sprite>(IconPath);
        }

        return __tacticSprites;
      }
    }

    private Sprite[] __tacticSprites;

    /// <summary>
    /// Falls back to this object's own Image when iconObject is not assigned.
    /// </summary>
    private Image _icon {
      get {
        if (__icon == null) {
          __icon = iconObject != null ? iconObject : GetComponent<Image>();
        }

        return __icon;
      }
    }

    private Image __icon;
    private CanvasGroup _canvasGroup;

    private CanvasGroup canvasGroup {
      get {
        if (_canvasGroup == null) {
          _canvasGroup = GetComponent<CanvasGroup>();
        }
        return _canvasGroup;
      }
    }

    public event Action<int> onUseTactic;

    protected void Awake() {
      if (hideOnAwake) {
        hideComplete();
      }
      // The scale is captured once so that show can restore it.
      _defaultScale = transform.localScale;
    }

    public void setIconsCache(Sprite[] tacticSprites) {
      __tacticSprites = tacticSprites;
    }

    public void setIcon(string iconName, int level) {
      // Example: setIcon("default_attack", 1) looks for a sprite named "default_attack_1"; if none
      // matches, the icon's sprite becomes null.
      var findedIconSprite = Array.Find(_tacticSprites, item => item.name == string.Format("{0}_{1}", iconName, level));
      _icon.sprite = findedIconSprite;
    }

    public void show(string iconName, int level) {
      gameObject.SetActive(true);

      _icon.enabled = true;
      enabled = true;
      transform.localScale = _defaultScale;

      setIcon(iconName, level);
      changeAlpha(0f);
      // iTween calls changeAlpha by name on every update with a value from 0 to 1 over showTime,
      // ignoring time scale, so renaming that method breaks the fade.
      iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", showTime, "onupdate", "changeAlpha", "ignoretimescale", true));
    }

    public void show() {
      show("default_attack", 1);
    }
    
    /// <summary>
    /// A selected icon with a particle prefab only hides its image and stays active; an unselected
    /// icon is deactivated and its current particle destroyed.
    /// </summary>
    public void hide(bool isSelected) {
      if (isSelected) {
        if (particlePrefab != null) {
          _icon.enabled = false;
        }
      } else {
        hideComplete();
      }
    }

    private void hideComplete() {
      gameObject.SetActive(false);
      if (_currentParticle != null) {
        Destroy(_currentParticle.gameObject);
      }
    }

    private void changeAlpha(float newAlpha) {
      canvasGroup.alpha = newAlpha;
    }

    public void OnPointerDown(PointerEventData eventData) {
      if (!interactable) {
        return;
      }

      _icon.color = new Color(0.7f, 0.7f, 0.7f);
    }

    public void OnPointerUp(PointerEventData eventData) {
      if (!interactable) {
        return;
      }

      _icon.color = Color.white;
      if (onUseTactic != null) {
        onUseTactic(tacticId);
      }
      // Turns this component off after use; show turns it back on.
      enabled = false;
    }
  }


}
