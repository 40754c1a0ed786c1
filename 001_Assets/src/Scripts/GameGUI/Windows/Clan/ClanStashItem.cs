/*
 * Slider for a clan stash share. It shows the chosen value as a percentage, shifts its background
 * colour from red toward green, and previews each member's clan point reward. setStashData is
 * expected before Start, since Start applies the stored value and range, then reads whether the
 * player may change the stash. Without that right, the slider snaps back on every change and
 * tapping point shows a tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using GameGUI.Windows;
using Data;
using TMPro;
using System;

namespace GameGUI.Windows.Clan
{
    public class ClanStashItem : MonoBehaviour
    {
        [SerializeField]
        RewardPanel reward;

        [SerializeField]
        Slider slider;

        [SerializeField]
        float color_factor = 2f;

        [SerializeField]
        Button point;

        [SerializeField]
        Image sliderBackColor;

        [SerializeField]
        TextMeshProUGUI percent;

        [SerializeField]
        GameObject lockIcon;

        float _offsetValue;
        bool _onlyread = false;

        private float _currentValue;
        public float stashValue { get { return _currentValue; } }        

        float _diff;
        float _minValue;
        int _countMember;
        int _stash;

        public void Start()
        {                       

            slider.onValueChanged.AddListener(valueChangeCheck);
            slider.value = _currentValue;
            setSliderValues(_currentValue);

            chekPrivacy();

            point.onClick.RemoveAllListeners();
            point.onClick.AddListener(lockedSlider);
        }

        public void valueChangeCheck(float value)
        {
            if (_onlyread)
            {
                slider.value = _currentValue;
            }
            else
            {
                setSliderValues(value);
            }
        }

        public void setStashData(float minValue, float maxValue, float currentValue, int count, int stash)
        {
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            _diff = maxValue - minValue;
            _minValue = minValue;
            _stash = stash;
            // A zero member count hides the item, and calculateReward then skips its division.
            if (count == 0)
            {
                gameObject.SetActive(false);
            }
            _countMember = count;
            _currentValue = currentValue;
        }

        void lockedSlider()
        {
            if (_onlyread)
            {
                Tooltip.show("clan_stash_manage", lockIcon.transform);
            }
        }

        void setSliderValues(float value)
        {
            _currentValue = value;
            // The value is shown as a fraction times 100, for example 0.35 shows 35%.
            percent.text = Math.Round(_currentValue * 100f) + "%";
            // For example min 0, max 1 and value 0.25 give factor 0.25, and with color_factor 2
            // the colour is (1.5, 0.5, 0); components above 1 are not clamped here.
            float factor = (float)(value - _minValue) / _diff;
            Color currentColor = new Color(color_factor * (1 - factor), color_factor * factor, 0);
            sliderBackColor.color = currentColor;

            calculateReward();
        }

        void calculateReward()
        {
            int membersOfClan = _countMember;
            if (membersOfClan != 0)
            {
                // Integer share per member, for example value 0.5, stash 100 and 3 members give
                // (int)50 / 3 = 16.
                int rewardValue = (int)(_currentValue * _stash) / membersOfClan;
                reward.setRewards(new Game.Auxiliary.RecompenseHelper { clan_points = rewardValue }, item => { item.additionalTextColor = GUIConstant.ColorAction; });
            }
        }

        void chekPrivacy()
        {
            _onlyread = !ClanGOHelper.PlayerRights.canChangeStash;

            lockIcon.SetActive(_onlyread);
        }
    }
}
