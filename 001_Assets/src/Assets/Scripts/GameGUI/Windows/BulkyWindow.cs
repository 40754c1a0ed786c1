/*
 * Base dialog type whose isCleanup override returns true.
 */
namespace GameGUI {
  public abstract class BulkyWindow : GUIDialog {
    public override bool isCleanup { get { return true; } }
  }
}
