/*
 * Exposes an avatar's background and picture images, passes click subscriptions straight to its
 * button, and shows or hides a toggle marker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Profile
{
  public class ProfileAvatar : MonoBehaviour
  {
    [SerializeField] Image      _back;
    [SerializeField] Image      _avatar;
    [SerializeField] Button     _button;
    [SerializeField] GameObject toggle;
    public           Color      backColor;

    public Image back
    {
      get
      {
        return _back;
      }
    }

    public Image avatar
    {
      get
      {
        return _avatar;
      }
    }

    public event UnityEngine.Events.UnityAction onClick
    {
      add
      {
        _button.onClick.AddListener(value);
      }
      remove
      {
        _button.onClick.RemoveListener(value);
      }
    }

    public void setToggle(bool toggled)
    {
      if (toggled)
      {
        // Starting from zero scale lets the marker pop in over 0.35 seconds with an overshooting
        // ease that ignores time scale. Hiding happens instantly.
        toggle.transform.localScale = Vector3.zero;
        toggle.SetActive(true);
        iTween.ScaleTo(toggle, iTween.Hash("scale", Vector3.one,"time", 0.35f, "easeType", iTween.EaseType.easeOutBack, "ignoreTimeScale", true));
      }
      else
      {
        toggle.SetActive(false);
      }
    }
  }
}
