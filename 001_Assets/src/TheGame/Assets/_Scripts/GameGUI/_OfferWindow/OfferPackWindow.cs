/*
 * Shows a hero offer pack: showPack creates one OfferPackItem per client option, sorted by
 * discount rate from high to low so the largest discount gets index 0, and stores them by option
 * key. The countdown label stays hidden until started_at plus no_timer_duration, then counts down
 * to ends_at. When the countdown ends, or when the offer is flagged as a last chance, the window
 * switches to a layout with the deny-forever button. Purchases are counted, and the window closes
 * once every listed option is bought.
 */
using Common;
using Data;
using Server;
using Data.Server;
using Data.Server.Game;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using Data.GameObjects;

namespace GameGUI
{
    public class OfferPackWindow : OfferWindow
    {
        readonly LazyInjection<IServer> _server = new LazyInjection<IServer>();

        [SerializeField]
        Text _packDuration;
        [SerializeField]
        OfferPackItem _packItemPrefab;
        [SerializeField]
        GridLayoutGroup _packContent;
        [SerializeField]
        Button _denyForeverButton;

        /// <summary>
        /// Items by option key; onPurchaseComplete looks them up by the key it receives.
        /// </summary>
        Dictionary<string, OfferPackItem> _packItems = new Dictionary<string, OfferPackItem>();
        IServerTime _serverTime;

        OfferData _offerData;
        /// <summary>
        /// Count of bought options, seeded from is_buyed in showPack and compared with the item
        /// count on each purchase.
        /// </summary>
        int _optionsPurchsed;
        

        public OfferPackWindow():
            base()
        {
        }

        protected override void Awake()
        {

            base.Awake();
            _serverTime = TheGame.ioc.getClass<IServerTime>();
        }

        public void showPack(bool isModal, OfferData offerData, Dictionary<string, OfferItemData> offerItemDatas, bool isSeen)
        {          
            base.show(isModal);
            _packItems.Clear();
            _offerData = offerData;
            if (_offerData.is_last_chance == 1)  {
                showLastChance();
            }
			_mainTitle.text = _localization.instance.localizedOrKey(_offerData.client.title_loc);

            ProcessTimer();

            // This runs only if ProcessTimer has left the label active, that is, once the no-timer
            // period is over.
            if (_packDuration != null && _packDuration.gameObject.activeInHierarchy)
            {
                _packDuration.color = GUIConstant.ColorAttention;
                _guiTimer.instance.createUpdateTimer(
                    GUITimerSettings.fromStop(_packDuration, _offerData.ends_at)
                    .apply(TimeFormatter.formatTimeLong,
                           () =>
                           {
                               showLastChance();
                           }));
            }

            var clientOptions = _offerData.client.options.ToList();
            // The comparison is reversed (pair2 against pair1) to sort from high to low; discount
            // rates of 30 and 50 put the 50 option first at index 0.
            clientOptions.Sort((pair1, pair2) => pair2.Value.discount_rate.CompareTo(pair1.Value.discount_rate));

            int index = 0;
            foreach (var clientOption in clientOptions)
            {
                var packItem = _packItemPrefab.gameObject.InstantiateInParent<OfferPackItem>(_packContent.transform, false);
                // The server options, client options and item data are all indexed by the same
                // key, so each key must exist in all three dictionaries.
                packItem.Init(index, _offerData.options[clientOption.Key], _offerData.client.options[clientOption.Key], offerItemDatas[clientOption.Key]);
                index++;

                if (_offerData.options[clientOption.Key].is_buyed == 1)
                    _optionsPurchsed++;
                
                _packItems.Add(clientOption.Key, packItem);
            }
        }

        void ProcessTimer()
        {
            // The countdown appears at started_at + no_timer_duration, for example 1000 + 600 =
            // 1600, converted by unixTimeStampToDateTime.
            long firstStepTime = _offerData.started_at + _offerData.no_timer_duration;
            DateTime firstStep = firstStepTime.unixTimeStampToDateTime();
            if (firstStep <= _serverTime.now)
                    ActivateTimer();
            else
            {
                _packDuration.gameObject.SetActive(false);
                // If that moment is still ahead, the remaining time is scheduled in whole
                // milliseconds, cast to int.
                var delta = firstStep - _serverTime.now;
                IScheduler sc = TheGame.ioc.getClass<IScheduler>();
                sc.schedule((int)delta.TotalMilliseconds, _ =>
                {
                    ActivateTimer();
                });
            }
        }

    private void ActivateTimer()
    {
        if (_packDuration != null)
        {
            _packDuration.gameObject.SetActive(true);
            _packDuration.color = GUIConstant.ColorAttention;
            _guiTimer.instance.createUpdateTimer(
                GUITimerSettings.fromStop(_packDuration, _offerData.ends_at)
                .apply(TimeFormatter.formatTimeLong, () => { showLastChance(); }));
        }
    }

        void showLastChance()
        {
            _packDuration.gameObject.SetActive(false);
            _closeButton.gameObject.SetActive(false);

            // Keeps the cell width and takes the cell height from the content's LayoutElement
            // minHeight.
            _packContent.cellSize = new Vector2(_packContent.cellSize.x, _packContent.GetComponent<LayoutElement>().minHeight);
            _denyForeverButton.gameObject.SetActive(true);
        }

        public void onDenyForeverClicked()
        {            
            // On success the window clears its items and closes; on error it only logs and stays
            // open.
            _server.instance.sendMessage(new Data.Server.Game.SMOfferDisable(_offerData.id),
              (command, userMessage) =>
              {
                  _packItems.Clear();
                  close();
              }, error => TheGame.ioc.getClass<ILog>().LogError("OfferPackWindow", error));            
        }

        /// <summary>
        /// packItem is the option key. For example, with three items and one already bought at
        /// show, the second purchase brings the count to 3 and closes the window, while the first
        /// purchase only marks its item.
        /// </summary>
        public virtual void onPurchaseComplete(string packItem)
        {                        
            _optionsPurchsed++;
            if (_optionsPurchsed == _packItems.Count)
            {
                _packItems.Clear();
                close();
            }
            else
            {
                _packItems[packItem].OnPurchased();
            }
        }

        public override void close()
        {
             UnityEngine.Debug.Log("Close OfferPackWindow");
             base.close();
        }
    }
}
