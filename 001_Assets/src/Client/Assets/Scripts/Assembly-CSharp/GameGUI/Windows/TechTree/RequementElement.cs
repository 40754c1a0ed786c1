/*
 * Scene references for one requirement row: pass marker, fail marker and text.
 */
using UnityEngine;

namespace GameGUI.Windows.TechTree
{
    public class RequementElement : MonoBehaviour
    {
        public GameObject pass;

        public GameObject fail;

        public TMPro.TextMeshProUGUI requementText;
    }
}
