/*
 * Bundles an avatar's string id, its availability flag and its template into one value type, with
 * all three filled by the single constructor.
 */
using GameGUI.Other;
using GameGUI.Widgets;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Profile
{
  public struct AvatarWrapper
  {
    public string                   id;
    public bool                     available;
    public Game.Avatar.AvatarTemplate template;

    public AvatarWrapper(string id, bool available, Game.Avatar.AvatarTemplate template)
    {
      this.id = id;
      this.available = available;
      this.template = template;
    }
  }
}
