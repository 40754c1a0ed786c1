/*
 * Wraps a Button with an optional notification object and a rotatable marker. A click turns the
 * marker to 180 degrees and re-raises onClick, and setNotif shows or hides the notification.
 */
using System;
using Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI
{
    public class ButtonExtraImg : MonoBehaviour
    {
        [SerializeField]
        private GameObject _selected;

        [SerializeField]
        private Button _button;

        [SerializeField]
        private GameObject _notif;

        [SerializeField]
        private RectTransform _marker;

        public event Action onClick;

        public bool Selected
        {
            set
            {
                if (_marker != null)
                {
                    _marker.localRotation = Quaternion.Euler(0, 0, value ? 180 : 0);
                }
            }
        }

        public void Awake()
        {
            _button.onClick.AddListener(() =>
            {
                // With no onClick subscriber, the click changes nothing, not even the marker.
                if (onClick != null)
                {
                    Selected = true;
                    onClick();
                }
            });
        }

        public void setNotif(bool isActive)
        {
            if (_notif == null)
                return;
            
            _notif.SetActive(isActive);
        }
    }
}
