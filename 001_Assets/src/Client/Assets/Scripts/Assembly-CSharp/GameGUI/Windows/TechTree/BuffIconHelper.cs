/*
 * Looks up buff icon sprites by name in one Resources folder. Every sprite there is loaded on the
 * first lookup and the array is cached. getSprite returns null when no sprite's name matches
 * exactly.
 */
using UnityEngine;

namespace GameGUI.Windows.TechTree
{
    public static class BuffIconHelper
    {
        private const string BuffIconPath = "GUI/Sprites/buff_icons";

        private static Sprite[] __buffSprite;

        private static Sprite[] _buffSprite
        {
            get
            {
                if (__buffSprite == null)
                    __buffSprite = Resources.LoadAll<Sprite>(BuffIconPath);
                return __buffSprite;
            }
        }

        public static Sprite getSprite(string buffName)
        {
            var foundedSprite = System.Array.Find(_buffSprite, sprite => { return sprite.name == buffName; });
            return foundedSprite;
        }
    }
}
