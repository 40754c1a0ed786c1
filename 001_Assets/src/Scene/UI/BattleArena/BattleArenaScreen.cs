/*
 * On Awake, reparents this object under the transform of the first BattleScreen found in the
 * loaded scenes.
 */
using UnityEngine;

namespace GameGUI
{
    public class BattleArenaScreen: MonoBehaviour
    {
        private void Awake()
        {
            var _battleScreen = GameObject.FindObjectOfType<BattleScreen>();
            transform.SetParent(_battleScreen.transform);
        }
    }

}
