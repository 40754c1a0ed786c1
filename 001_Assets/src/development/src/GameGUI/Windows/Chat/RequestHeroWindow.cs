/*
 * Lets the player pick a hero to request from the clan. writeRequestList builds a vertical
 * carousel over the heroes, with this window acting as the factory for its items. Each portrait
 * created calls OnRequest when chosen. OnRequest opens a confirmation panel showing the hero's
 * portrait and the formatted experience difference. Confirming raises onRequestHeroCLick with the
 * hero id.
 */
using System;
using System.Collections.Generic;
using Controls;
using UnityEngine;
using UnityEngine.UI;
using GameGUI.Windows.Clan;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using TMPro;
using Platform;

namespace GameGUI.Windows.Chat
{
    public class RequestHeroWindow : GUIDialog, ICarouselFactory<PlayerHero>
    {        
        private const string RequestLoc = "clans/hero_request_window/message";
        
        [SerializeField] private GameObject _requestCard;
        [SerializeField] private GameObject _subRequest;
        [SerializeField] private TextMeshProUGUI _countToRequest;
        [SerializeField] private Image _card;
        [SerializeField] private Button _applyRequest;
        [SerializeField] private Button _cancelRequest;
        public Carousel.CarouselVerticalScroller _scrollRect;
        protected LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

        public Action<string> onRequestHeroCLick;
        
        Carousel<PlayerHero> _carousel;
        
        
        public RequestHeroWindow(){ }
        
        public ICarouselItem<PlayerHero> Create(RectTransform parent)
        {
            // Instantiates the card prefab under the carousel's parent and points its callback at
            // OnRequest.
            var result = _requestCard.InstantiateInParent<HeroPortraitExtension>(parent, false);
            result.SetEnvironment(OnRequest);
            return result;
        }

        public void writeRequestList(List<PlayerHero> heroes)
        {
            // A new carousel is built on every call and replaces any previous one; its scroller is
            // reset before the heroes are loaded.
            _carousel = new Carousel<PlayerHero>(_scrollRect, this);
            _carousel.ResetScroller();
            _carousel.Init(heroes);
            
            // The confirmation panel stays hidden until a hero is chosen.
            _subRequest.SetActive(false);
        }

        private void OnRequest(HeroPortraitExtension card)
        {
            _subRequest.SetActive(true);
            // The portrait sprite is looked up in the HeroesPortraits bundle by the hero id.
            _card.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "HeroesPortraits", card.id);
            _countToRequest.text = string.Format(_localization.instance.localizedOrKey(RequestLoc), GUIUtils.formatNumber(card.expDiff, false));
            // Clears the previous hero's handlers so confirm and cancel act only on the card just
            // picked.
            _applyRequest.onClick.RemoveAllListeners();
            _cancelRequest.onClick.RemoveAllListeners();

            _applyRequest.onClick.AddListener(() =>
            {
                onRequestHeroCLick(card.id);
            });

            _cancelRequest.onClick.AddListener(() =>
            {
                _subRequest.SetActive(false);
            });
        }
    }
}
