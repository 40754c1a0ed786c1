/*
 * Keeps a component's GameObject name as a base plus one swappable status suffix, so states such
 * as locked or affordable appear in the name.
 */
using UnityEngine;

namespace GameGUI
{
  public class NameChanger
  {
    public const string CanAfford = "_affordable";
    public const string CannotAfford = "_unaffordable";
    public const string Locked = "_locked";
    public const string Confirming = "_confirm";
    private readonly Component _target;
    private string _baseName;
    private string _statusName;

    public NameChanger(Component target)
    {
      this._target = target;
      // The name at construction becomes the base, and the status starts null, which adds nothing
      // when concatenated.
      this._baseName = this._target.name;
    }

    public void changeBase(string baseName)
    {
      this._baseName = baseName;
      this.appendToBase(this._statusName);
    }

    public void appendToBase(string statusName)
    {
      this._statusName = statusName;
      this._target.name = this._baseName + this._statusName;
    }

    public void appendAffordable(bool playerCanPay)
    {
      if (this._baseName.Contains("_affordable"))
        this._baseName = this._baseName.Replace("_affordable", string.Empty);
      if (this._baseName.Contains("_unaffordable"))
        this._baseName = this._baseName.Replace("_unaffordable", string.Empty);
      // Strips old affordability markers from the base first, so a base of 'Slot_affordable' given
      // false yields 'Slot_unaffordable' rather than a doubled suffix.
      this.appendToBase(!playerCanPay ? "_unaffordable" : "_affordable");
    }

    public void clearAppend()
    {
      this.appendToBase(string.Empty);
    }
  }
}
