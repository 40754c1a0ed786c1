/*
 * Base dialog type whose UI mode is Background_Labels.
 */
namespace GameGUI {
  public abstract class GameplayWindow : GUIDialog {
    public override UIMode uiMode { get { return UIMode.Background_Labels; } }
  }
}
