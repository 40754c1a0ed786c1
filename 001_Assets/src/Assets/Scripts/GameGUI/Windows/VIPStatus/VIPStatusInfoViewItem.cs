/*
 * Carousel item for one VIP level. VIPStatusElementInfo holds a level's number, requirements and
 * bonuses plus the shared VIPStatusInfo, and Init renders it. It sets the level label, a
 * background chosen by type and by whether this is the player's current level, the requirement and
 * bonus texts, a progress bar shown only on the next level, type-specific icons and tooltip, and
 * grayscale for levels above the current one. Clear and Dispose do nothing, so an item keeps its
 * state until Init runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data.GameObjects;
using Game;
using Game.Requirements;
using GameGUI.Other;
using Platform;
using StringInject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.VIPStatus
{
    /// <summary>
    /// Settings for one level; level is 1-based, and data points to the status shared by all
    /// levels.
    /// </summary>
    public class VIPStatusElementInfo
    {
        public int level;
        public List<Requirement> level_reqs;
        public float currency_bonus;
        public BonusesHelper.CardBonuses card_bonus;
        public VIPStatusInfo data;
    }
    
    public class VIPStatusInfoViewItem : GUIView, ICarouselItem<VIPStatusElementInfo>
    {   
        /// <summary>
        /// Indexed by level - 1, so each sprite list needs as many entries as there are levels.
        /// </summary>
        [SerializeField] private List<Sprite> _paymentHeaderIcons;
        [SerializeField] private Image _paymentHeaderIcon;
        
        [SerializeField] private List<Sprite> _collectionHeaderIcons;
        [SerializeField] private Image _collectionHeaderIcon;
        
        [SerializeField] private Image _headImage;
        [SerializeField] private Sprite _headSprite;
        [SerializeField] private Sprite _headCollectionSprite;
        [SerializeField] private Sprite _headPaymentSprite;
        [SerializeField] private TextMeshProUGUI _levelText;

        [SerializeField] private Image _back;

        [SerializeField] private Slider _progress;
        [SerializeField] private Text _progressText;

        [SerializeField] private CardBonuses _cardBonuses;
        [SerializeField] private Text _currencyBonusText;
        [SerializeField] private RewardPanel _currencyBonusPanel;
        [SerializeField] private Button _requarementsTooltipButton;
        [SerializeField] private Text _requarementsText;
        [SerializeField] private GameObject _requarementsCollectionIcon;
        [SerializeField] private GameObject _requarementsPaymentIcon;
        
        [SerializeField] private GameObject _collectionIcon;
        [SerializeField] private GameObject _collectionActiveIcon;
        [SerializeField] private GameObject _paymentIcon;
        [SerializeField] private GameObject _paymentActiveIcon;
        
        [SerializeField] private Grayscaler _grayscaler;

        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        
        public VIPStatusElementInfo Data { get; set; }
        
        public RectTransform Rect
        {
            get { return (RectTransform) transform; }
        }

        protected override void Awake()
        {
            base.Awake();
            
            // The currency bonus panel is filled once here, whatever the level data.
            _currencyBonusPanel.setRewards(BonusesHelper.BonusCurrencies);
        }

        public void Init(VIPStatusElementInfo data)
        {
            Data = data;

            // Only the level equal to the player's current level uses the active backgrounds,
            // icons and header.
            var isCurrentLevel = data.level == data.data.currentLevel;

            
            localization.translate(_levelText).format(data.level);


            // e.g. Payment at the current level loads "Sprites/VIP/VIP_Payment_back_active", and
            // any other Payment level loads "Sprites/VIP/VIP_Payment_back".
            _back.sprite = _resourceManager.instance.getResource<Sprite>("Sprites/VIP/" + string.Format("VIP_{0}_back{1}", data.data.type.ToString(), isCurrentLevel ? "_active" : string.Empty));
            
            // Only the first requirement's value is shown; with no requirements the text is empty.
            _requarementsText.text = data.level_reqs != null && data.level_reqs.Count > 0 ? GUIUtils.formatNumber(data.level_reqs[0].value) : string.Empty;
            // The text is reset to the template on every Init, so format always works on the
            // placeholder and not on a value left by an earlier call.
            _currencyBonusText.text = "+{0}%";
            _currencyBonusText.format(Utils.floatToPercent(data.currency_bonus));
            _cardBonuses.updateBonuses(data.card_bonus);
            
            updateProgress(data);
            updateType(data.data.type, isCurrentLevel, data.level);

            _collectionIcon.gameObject.SetActive(data.data.type == GOVIPStatusType.Collection && isCurrentLevel == false);
            _collectionActiveIcon.gameObject.SetActive(data.data.type == GOVIPStatusType.Collection && isCurrentLevel);
            _paymentIcon.gameObject.SetActive(data.data.type == GOVIPStatusType.Payment && isCurrentLevel == false);
            _paymentActiveIcon.gameObject.SetActive(data.data.type == GOVIPStatusType.Payment && isCurrentLevel);
            
            // Levels above the current one are greyed; the current and lower levels keep their
            // colour.
            _grayscaler.setGrayscaleMode(data.level > data.data.currentLevel, true, true);

        }

        public void Clear()
        {
           
        }

        public void Dispose()
        {
         
        }
        
        /// <summary>
        /// Progress appears only on the level right after the current one; e.g. at current level 2,
        /// level 3 shows it and every other level hides it.
        /// </summary>
        private void updateProgress(VIPStatusElementInfo data)
        {
            if (data.level == data.data.currentLevel + 1)
            {
                _progress.gameObject.SetActive(true);
                    
                var levelReqs = data.level_reqs;
                _progress.minValue = 0;
                // The next level must have at least one requirement; the first one's value is the
                // bar's maximum.
                _progress.maxValue = levelReqs.First().value;
                // Clamped to [0, max]; e.g. progress 1500 against a requirement of 1000 fills the
                // bar and reads 1000 / 1000.
                _progress.value = Mathf.Max(Mathf.Min(data.data.progressValue, _progress.maxValue), _progress.minValue);
                _progressText.format(GUIUtils.formatNumber(Utils.roundFloat(_progress.value)), GUIUtils.formatNumber(Utils.roundFloat(_progress.maxValue)));
            }
            else
            {
                _progress.gameObject.SetActive(false);
            }
        }

        private void updateType(GOVIPStatusType type, bool isCurrentLevel, int level)
        {
            // Listeners are cleared first because Init can run many times on one reused item.
            _requarementsTooltipButton.onClick.RemoveAllListeners();
            switch (type)
            {
                case GOVIPStatusType.Collection:
                    _requarementsCollectionIcon.gameObject.SetActive(true);
                    _requarementsPaymentIcon.gameObject.SetActive(false);

                    _paymentHeaderIcon.transform.parent.gameObject.SetActive(false);
                    _collectionHeaderIcon.transform.parent.gameObject.SetActive(true);
                    // level - 1 maps the 1-based level onto the sprite list, so level 1 uses index
                    // 0.
                    _collectionHeaderIcon.sprite = _collectionHeaderIcons[level - 1];

                    _headImage.sprite = isCurrentLevel ? _headCollectionSprite : _headSprite;
                    _requarementsTooltipButton.onClick.AddListener(() =>
                    {
                        Tooltip.show("collection_power", _requarementsText);
                    });
                    break;
                
                case GOVIPStatusType.Payment:
                    _requarementsCollectionIcon.gameObject.SetActive(false);
                    _requarementsPaymentIcon.gameObject.SetActive(true);
                    
                    _paymentHeaderIcon.transform.parent.gameObject.SetActive(true);
                    _paymentHeaderIcon.sprite = _paymentHeaderIcons[level - 1];  

                    _collectionHeaderIcon.transform.parent.gameObject.SetActive(false);

                    _headImage.sprite = isCurrentLevel ? _headPaymentSprite : _headSprite;
                    _requarementsTooltipButton.onClick.AddListener(() =>
                    {
                        // The payment tooltip describes the premium reward stat rather than using
                        // a plain text key.
                        Tooltip.Settings settings = new Tooltip.Settings(Tooltip.Type.reward_stat,
                            Game.Auxiliary.Recompense.premium.ToString(), _requarementsText.gameObject);

                        Tooltip.show(settings, _requarementsText);
                    });
                    break;
            }
        }
    }
}
