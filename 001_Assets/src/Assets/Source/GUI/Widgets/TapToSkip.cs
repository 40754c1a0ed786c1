/*
 * Plays its Animation component each time the prompt is enabled.
 */
using UnityEngine;

namespace GameGUI {

  public class TapToSkip : GUIView {
    
    private void OnEnable() {
      gameObject.GetComponent<Animation>().Play();
    }
  }

}
