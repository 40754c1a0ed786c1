/*
 * Subtitle view that sets its text and switches the animator's "Show" bool on when shown and off
 * when hidden.
 */
using TMPro;
using UnityEngine;

namespace GameGUI {
  public class Subtitles : GUIView
  {
    public Animator animator;
    public TextMeshProUGUI textGO;

    public void show(string text)
    {
      textGO.text = text;
      animator.SetBool("Show", true);
    }

    public override void hide()
    {
      animator.SetBool("Show", false);
      base.hide();
    }
  }

}
