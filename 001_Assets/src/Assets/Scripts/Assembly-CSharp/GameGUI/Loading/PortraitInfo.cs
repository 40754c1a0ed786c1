/*
 * Groups the text, TextMeshPro label, image and parent panel of one portrait stat section.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    [Serializable]
    public class PortraitInfo
    {
        public Text TextInfo;

        public TextMeshProUGUI TextMeshProInfo;

        public Image ImageInfo;

        public GameObject ParentPanel;
    }
}
