/*
 * End-of-war dialog. setData shows the win or loss art tinted with the player's clan flag, fills
 * the battle panel with both clans and their player counts, sets the localized result title and
 * lists clan rating and clan points with a sign. It then triggers the win or loss animation one
 * frame later. The statistics button raises onShowStat for the presenter, and Continue closes the
 * dialog.
 */
using Core;
using Data.GameObjects.Clan;
using Game.Auxiliary;
using Platform;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    public class ClanWarEndWindow : GUIDialog
    {
        [SerializeField]
        private ShipBattlePanel _battlePanel;

        [SerializeField]
        private Text _resultText;

        [SerializeField]
        private RewardPanel _resultRewardPanel;

        [SerializeField]
        private Button _showStatButton;

        [SerializeField]
        private Button _continueButton;

        [SerializeField]
        private Image _winImage;

        [SerializeField]
        private Image _looseImage;

        [SerializeField]
        private Image _ribbonImage;

        [SerializeField]
        private Image _clanEmblem;

        [SerializeField]
        private Material _desaturateMaterial;

        [SerializeField]
        private Animator _animator;

        private LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
        private LazyInjection<IClanHelper> _clanHelper = new LazyInjection<IClanHelper>();

        public event Action onShowStat;

        protected override void Start()
        {
            base.Start();

            _showStatButton.onClick.AddListener(() =>
            {
                onShowStat?.Invoke();
            });

            _continueButton.onClick.AddListener(() =>
            {
                close();
            });
        }

        public void setData(bool isPlayerAttacker, GOClanInfo friendClan, GOClanInfo foeClan, bool result, RecompenseHelper resultReward, int friendsPlayersCount, int foePlayersCount)
        {
            // Only the image for the actual result gets the flag colors; a defeat also gives the
            // ribbon the desaturate material.
            changeFlag(result ? _winImage : _looseImage, friendClan.avatar);
            if (!result)
            {
                _ribbonImage.material = _desaturateMaterial;
            }
            _battlePanel.updateTimer(-1);
            _battlePanel.updateData(isPlayerAttacker, friendClan, foeClan);
            _battlePanel.updatePlayersCount(friendsPlayersCount, foePlayersCount);

            _resultText.text = _localization.instance.localizedOrKey($"dialog/battle_end/title/{(result ? "victory" : "defeat")}");

            // Limits the panel to rating and points, the two values ClanWarEndPresenter fills.
            _resultRewardPanel.showedTypes = new List<Recompense> { Recompense.clan_rating, Recompense.clan_points };
            // Each item's displayed text is parsed back to an int after whitespace is removed. A
            // positive value gets "+" on victory and "-" on defeat; zero or unparsable text shows
            // 0 with no sign. For example, "1 250" on a defeat becomes "-" followed by 1250 run
            // through formatNumber.
            _resultRewardPanel.setRewards(resultReward, item =>
            {
                var sum = 0;
                var text = item.text.removeWhitespace();
                int.TryParse(text, out sum);
                item.text = string.Format("{0}{1}", sum > 0 ? (result ? "+" : "-") : string.Empty, sum.formatNumber());
            });

            StartCoroutine(showResultAnimation(result ? "IsWin" : "IsLoose"));
        }

        /// <summary>
        /// Sets the animator trigger one frame after setData instead of immediately.
        /// </summary>
        private IEnumerator showResultAnimation(string result)
        {
            yield return null;
            _animator.SetTrigger(result);
        }

        /// <summary>
        /// avatar must split on ';' into at least four parts: part 1 sets _EncounterColor, part 2
        /// picks the emblem and part 3 gives both the shield and emblem color. With fewer parts the
        /// indexing throws IndexOutOfRangeException.
        /// </summary>
        private void changeFlag(Image flagBack, string avatar)
        {
            var ins = avatar.Split(';');
            flagBack.material.SetColor(ShaderCachedProperties._EncounterColor, _clanHelper.instance.getColor(ins[1]));
            flagBack.material.SetColor(ShaderCachedProperties._ShieldColor, _clanHelper.instance.getColor(ins[3]));
            _clanEmblem.sprite = _clanHelper.instance.getEmblemSprite(ins[2]);
            _clanEmblem.color = _clanHelper.instance.getColor(ins[3]);
        }
    }
}
