/*
 * Pages through a list of VIP status types that levelled up, one entry per screen. show stores the
 * list and opens the dialog. showNextOrClose takes the last remaining entry and fills the level
 * texts, header, localized description, card bonuses and currency bonus for it. close is
 * overridden so that closing advances to the next entry. The dialog only really closes through
 * close(true), once the list is empty or the player has no VIP status.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using UnityEngine;
using UnityEngine.UI;
using Common;
using static Game.VIPStatus.VIPStatusSettings;
using StringInject;

namespace GameGUI.Windows.VIPStatusLevelUp
{
    public class VIPStatusLevelUpWindow : GUIDialog
    {
        [SerializeField] private Animations.AnimatorController _animatorController;
        [SerializeField] private Text _levelCollectionText;
        [SerializeField] private Text _levelPaymentsText;
        [SerializeField] private GameObject _collectionsHead;
        [SerializeField] private GameObject _paymentsHead;
        [SerializeField] private Text _description;
        [SerializeField] private RewardPanel _currencyBonusPanel;
        [SerializeField] private Text _currencyBonusText;
        [SerializeField] private CardBonuses _cardBonuses;
        
        private List<GOVIPStatusType> _levelUpdated;
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

        private GOVIPStatus vip_status { get { return _playerState.instance.state.vip_status; } }

        protected override void Awake()
        {
            base.Awake();
            // The currency bonus panel is filled once with the fixed bonus currencies; update only
            // changes its percentage text.
            _currencyBonusPanel.setRewards(BonusesHelper.BonusCurrencies);
        }

        public void show(List<GOVIPStatusType> levelUpdated)
        {
            _levelUpdated = levelUpdated;
            show();
            showNextOrClose();
        }

        public override void close()
        {
            showNextOrClose();
        }

        private void showNextOrClose()
        {
            if (_levelUpdated == null || _levelUpdated.Count == 0 || vip_status == null)
            {
                // This is the base close; the parameterless override never closes directly.
                close(true);
                return;
            }
            
            // The object is deactivated, the animator's saved parameters are cleared, and the
            // object is reactivated, so each entry starts from a reset animator state.
            gameObject.SetActive(false);
            _animatorController.clearSavedParameters();
            gameObject.SetActive(true);

            // Entries are consumed from the end: for a list of Collection then Payment, Payment is
            // shown first and Collection after the next close.
            var lastLevelUpdated = _levelUpdated[_levelUpdated.Count - 1];
            _levelUpdated.RemoveAt(_levelUpdated.Count - 1);
            update(lastLevelUpdated);
        }

        private void update(GOVIPStatusType type)
        {
            // The level is treated as 1-based: level 1 reads element 0 of card_bonus and
            // currency_bonus.
            var level = vip_status.getValue(type);
            _levelCollectionText.text = level.ToString();
            _levelPaymentsText.text = level.ToString();
            
            _collectionsHead.gameObject.SetActive(type == GOVIPStatusType.Collection);
            // Any type other than Collection shows the payments header.
            _paymentsHead.gameObject.SetActive(type != GOVIPStatusType.Collection);
            
            // The localization key is the enum name in lower case.
            localization.translate(type.ToString().ToLower(), _description);

            VIPStatusDataElement data = BonusesHelper.getDataForType(BonusesHelper.VIPStatusSettingsData, type);
            List<int> cardValues = data.card_bonus[level - 1].getValuesList();
            _cardBonuses.updateBonuses(cardValues);
            
            // The text is first set to a pattern, then its placeholder is filled with the bonus
            // converted by Utils.floatToPercent.
            _currencyBonusText.text = "+{0}%";
            _currencyBonusText.format(Utils.floatToPercent(data.currency_bonus[level - 1]));
        }
    }
}
