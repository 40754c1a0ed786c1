/*
 * Dialog listing per-member boss event results. setData sets the localized title from the boss id.
 * It runs a countdown when given a positive duration, and otherwise removes any timer and hides
 * the text. setMembers passes the ranked rows to the member list view.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    public class BossStatWindow : GUIDialog
    {
        #region Fields
        private LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
        private LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        [SerializeField] private Text _title;
        [SerializeField] private Text _timerText;
        [SerializeField] private EventMemberView _members;
        #endregion

        /// <summary>
        /// cooldownStop is used as a duration for GUITimerSettings.fromDuration. BossPresenter
        /// passes 0 during cooldown or when there is no event data, which hides the timer.
        /// </summary>
        public void setData(string bossName, long cooldownStop)
        {
            _title.text = _localization.instance.localizedOrKey(string.Format("dialog/boss/title/{0}", bossName));

            if (cooldownStop > 0)
            {
                _timerText.gameObject.SetActive(true);
                _guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(_timerText, cooldownStop)
                    .apply(time => string.Format(TheGame.ioc.getClass<ILocalization>().localizedOrKey("dialog/pvp_building/progress"),
                        Common.TimeFormatter.formatTimeLong(time))));
            }
            else
            {
                // Removing the timer stops a countdown left by an earlier setData call from
                // writing into the hidden text.
                _guiTimer.instance.tryRemoveTimer(_timerText);
                _timerText.gameObject.SetActive(false);
            }
        }

        public void setMembers(System.Collections.Generic.List<EventMemberInfo> bossMembers)
        {
            _members.setDataSource(bossMembers);
        }
    }
}
