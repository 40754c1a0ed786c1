/*
 * Person row for clan lists that adds an isMyClan flag. Both setting the flag and Awake pass it to
 * the profile view as its full-status setting. For a member of another clan, SetData removes all
 * click listeners after the base fills the row.
 */
using Controls;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using UnityEngine;
using Core;
using Common;
using UnityEngine.UI;

namespace GameGUI.Windows.Clan
{
    public class ClanPersonElement<T> : PersonElement<T>
    {
        private bool _isMyClan = true;

        public ClanPersonElement() { }

        public bool isMyClan
        {
            get
            {
                return _isMyClan;
            }
            set
            {
                _isMyClan = value;
                updateIsMyClanValue();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            updateIsMyClanValue();
        }
        
        public override void SetData(T data)
        {
            base.SetData(data);            
            if (!isMyClan && clickElement != null)
            {
                clickElement.onClick.RemoveAllListeners();
            }
        }

        private void updateIsMyClanValue()
        {
            if (profileView != null)
            {
                profileView.setShowFullStatus(isMyClan);
            }
        }
    }
}
