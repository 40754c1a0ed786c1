/*
 * One cell of the weekly day strip, drawn in one of three modes. Passed days show the reward
 * sprite at a fixed centred size with a win or lose check. The current day shows a colour-tinted
 * background filling its parent with an offset, plus the short day name. Future days show a tinted
 * background whose sprite depends on whether the day is the random one. ShowToolTip builds a
 * localization key from the day's time and result and opens a tooltip panel on click.
 */
using System;
using Common;
using Data.GameObjects;
using GameGUI;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    public class WeeklyDay : GUIView
    {
        [SerializeField] private Image _background;
        [SerializeField] private Text _dayNameShort;
        [SerializeField] private Material _colorizeMaterial;
        [SerializeField] private Button _toolTipBtn;
        [SerializeField] private Image _winCheck;
        [SerializeField] private Image _loseCheck;
        /// <summary>
        /// Indices used: 0 for the current day, 1 for a future day, 2 for the future random day, so
        /// at least three sprites are required.
        /// </summary>
        [SerializeField] private Sprite[] _currentFutureRandomBackgrounds;


        public enum WeeklyDayTime
        {
            Passed,
            Current,
            Future
        }

        public enum WeeklyDaySuccess
        {
            None,
            Win,
            Fail
        }

        public void showPassed(bool isWin, Sprite itemSprite)
        {
            _winCheck.color = GUIConstant.ColorAction;
            _loseCheck.color = GUIConstant.ColorWarning;
            
            _winCheck.gameObject.SetActive(isWin);
            _loseCheck.gameObject.SetActive(!isWin);
            
            // Clearing the colorize material lets the reward sprite draw with only the plain
            // colour applied.
            _background.material = null;
            _background.sprite = itemSprite;
            // Lost days are dimmed with ColorPaltry; won days keep the sprite's own colours.
            _background.color = isWin? Color.white : GUIConstant.ColorPaltry;
            _background.rectTransform.sizeDelta = new Vector2(98, 105);
            
            GUIUtils.positionCenter(_background.rectTransform);
            _dayNameShort.gameObject.SetActive(false);
        }
        
        public void showCurrent(Color color, string dayName)
        {
            _winCheck.gameObject.SetActive(false);
            _loseCheck.gameObject.SetActive(false);
            
            _background.material = _colorizeMaterial;
            _background.color = color;
            _background.sprite = _currentFutureRandomBackgrounds[0];
            // The current day fills its parent with a -20 vertical offset anchored at the end,
            // unlike the centred future days.
            GUIUtils.fillParent(_background.rectTransform, false, new Vector2(0, -20), GUIUtils.Slouch.Ending);

            _dayNameShort.text = dayName;
        }
        
        public void showFuture(Color color, string dayName, bool isRandom)
        {
            _winCheck.gameObject.SetActive(false);
            _loseCheck.gameObject.SetActive(false);
            
            _background.material = _colorizeMaterial;
            _background.color = color;
            _background.sprite = isRandom ? _currentFutureRandomBackgrounds[2] : _currentFutureRandomBackgrounds[1];
            GUIUtils.fillParent(_background.rectTransform, false, new Vector2(), GUIUtils.Slouch.Center);

            _dayNameShort.text = dayName;
            // The random day's name is black and others white; showCurrent leaves the text colour
            // as it is.
            _dayNameShort.color = isRandom ? Color.black : Color.white;
        }

        public void ShowToolTip(WeeklyDayTime time, string fractionName, WeeklyDaySuccess success = WeeklyDaySuccess.None)
        {
            // Example keys: Future with None gives "weekly_day_future"; Passed with Win gives
            // "weekly_day_passed_win". Current also uses the "passed" prefix.
            string tootlTipKey = time == WeeklyDayTime.Future ? "weekly_day_future" : "weekly_day_passed";
            switch (success)
            {
                case WeeklyDaySuccess.Fail:
                    tootlTipKey += "_fail";
                    break;
                case WeeklyDaySuccess.Win:
                    tootlTipKey += "_win";
                    break;
                case WeeklyDaySuccess.None: 
                    break;
                default:
                    // Any value outside the three enum members throws.
                    throw new ArgumentOutOfRangeException("success", success, null);
            }
            Tooltip.Settings tooltipSettings = new Tooltip.Settings(_toolTipBtn.gameObject, tootlTipKey, fractionName);
            // Every call adds another listener, so calling this once per cell keeps one tooltip
            // per click. Each click loads a new Tooltip panel under the button.
            _toolTipBtn.onClick.AddListener(() =>
            {
                Tooltip tooltip = guiLoader.instance.loadPanel<Tooltip>(_toolTipBtn.transform);
                tooltip.show(tooltipSettings);
            });
        }
    }
}
