/*
 * Base dialog for clan stash windows that shows the stash countdown in timerText. Start calls
 * setTimer. When ClanGOHelper reports a positive value, setTimer starts a GUI timer that formats
 * the remaining time with a localized template; otherwise it removes any timer on that text and
 * hides it.
 */
using Core;
using Data;
using Data.Settings;
using GameGUI;
using UnityEngine;
using UnityEngine.UI;
using Common;

namespace GameGUI.Windows.Clan
{
    public class ClanStashWindow : GUIDialog
    {
        [SerializeField]
        private Text timerText;

        private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

        protected override void Start()
        {
            base.Start();
            setTimer();
        }

        /// <summary>
        /// Write-only: shows or hides the timer text without starting or stopping the timer itself.
        /// </summary>
        public bool isTimerActive
        {
            set
            {
                timerText.gameObject.SetActive(value);
            }
        }

        public void setTimer()
        {
            var value = ClanGOHelper.getCurrentStashTimer();
            if (value > 0)
            {
                timerText.gameObject.SetActive(true);
                _guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(timerText, value).apply(time => string.Format(TheGame.ioc.getClass<ILocalization>(false).localizedOrKey("clans/clan_stash/timer"), TimeFormatter.formatTimeShortTimer(time))));
            }
            else
            {
                _guiTimer.instance.tryRemoveTimer(timerText);
                timerText.gameObject.SetActive(false);
            }
        }
    }
}
