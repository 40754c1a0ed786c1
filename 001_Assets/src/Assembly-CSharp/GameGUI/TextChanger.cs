/*
 * Remembers a Text's content at construction so that setInitial can restore it after replace
 * changes the shown string.
 */
using UnityEngine.UI;

namespace GameGUI
{
  public class TextChanger
  {
    private readonly Text _target;
    private readonly string _defaultText;

    public TextChanger(Text target)
    {
      this._target = target;
      this._defaultText = this._target.text;
    }

    public void setInitial()
    {
      this._target.text = this._defaultText;
    }

    public void replace(string value)
    {
      this._target.text = value;
    }
  }
}
