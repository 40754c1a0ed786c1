/*
 * Shows a clan leaderboard in one of two modes. In global mode the first three clans go into fixed
 * podium slots and the rest become cloned rows. In daily mode every clan becomes a cloned row
 * showing its signed power change. The view sets each element's mode through SetEnvironment before
 * calling SetData, because SetData reads that flag to choose the text and the tooltip.
 * SetupPoolItem destroys the rows it tracked in _clans before adding new ones, and adds the
 * player's own clan profile last when one is given.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects.Clan;
using GameGUI.Carousel;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Ladder
{
    public class ClanLadderElement : ClanElement
    {
        [SerializeField]
        private Button _powerIcon;

        [SerializeField]
        private TMPro.TextMeshProUGUI clanPower;

        /// <summary>
        /// Mode flag read inside SetData. It must be set through SetEnvironment before SetData, or
        /// the row shows total power instead of the change.
        /// </summary>
        private bool _isDaily;

        public void SetEnvironment(bool isDaily)
        {
            _isDaily = isDaily;
        }

        public override void SetData(GOClanMeta data)
        {
            base.SetData(data);
            if (_isDaily)
            {
                // Builds the sign separately and formats the absolute value. A delta of -1500
                // shows "-" before the formatted 1500, 20 shows "+20", and 0 shows with no sign.
                clanPower.text = $"{(data.power_delta > 0 ? "+" : data.power_delta < 0 ? "-" : string.Empty)}{GUIUtils.formatNumber(Mathf.Abs(data.power_delta))}";
                // Listeners are cleared before one is added because a row can receive SetData more
                // than once. Without this, every refresh would stack another tooltip handler.
                _powerIcon.onClick.RemoveAllListeners();
                _powerIcon.onClick.AddListener(delegate
                {
                    Tooltip.show("clan_collection_power_change", _powerIcon);
                });
            }
            else
            {
                // The int cast drops any fractional part of the clan power before formatting.
                int power = (int)data.clanInfo.power;
                clanPower.text = GUIUtils.formatNumber(power);
                _powerIcon.onClick.RemoveAllListeners();
                _powerIcon.onClick.AddListener(delegate
                {
                    Tooltip.show("clan_collection_power", _powerIcon);
                });
            }
        }
    }
    public class ClanLadderView : ClanView<ClanLadderElement, GOClanMeta>, ICarouselFactory<GOClanMeta>
    {
        [SerializeField]
        private ClanLadderElement[] _specItms;

        [SerializeField]
        private RectTransform _otherItms;

        [SerializeField]
        private CarouselVerticalScroller _scrollRect;

        private Carousel<GOClanMeta> _carousel;

        /// <summary>
        /// Tracks both cloned rows and carousel-created items, so clearData can destroy all of them
        /// on the next refresh.
        /// </summary>
        private List<ClanLadderElement> _clans = new List<ClanLadderElement>();

        private bool _isDaily;

        public bool isDaily
        {
            set
            {
                _isDaily = value;
                // Hides the container of the podium slots in daily mode, reached through the first
                // slot's parent. This requires the slots to share that parent.
                _specItms[0].transform.parent.gameObject.SetActive(!_isDaily);
            }
        }

        public void SetupPoolItem(List<GOClanMeta> data, GOClanMeta clanProfile)
        {
            // In global mode rows start at index 3, because indices 0 to 2 fill the podium; in
            // daily mode every entry becomes a row.
            int start = 0;
            if (data != null)
            {
                if (!_isDaily)
                {
                    start = 3;
                    if(data.Count > 0)
                    {
                        _specItms[0].gameObject.SetActive(true);
                        _specItms[0].SetEnvironment(_isDaily);
                        _specItms[0].SetData(data[0]);
                    }
                    else
                    {
                        _specItms[0].gameObject.SetActive(false);
                    }

                    if (data.Count > 1)
                    {
                        _specItms[1].gameObject.SetActive(true);
                        _specItms[1].SetEnvironment(_isDaily);
                        _specItms[1].SetData(data[1]);
                    }
                    else
                    {
                        _specItms[1].gameObject.SetActive(false);
                    }

                    if (data.Count > 2)
                    {
                        _specItms[2].gameObject.SetActive(true);
                        _specItms[2].SetEnvironment(_isDaily);
                        _specItms[2].SetData(data[2]);
                    }
                    else
                    {
                        _specItms[2].gameObject.SetActive(false);
                    }
                }

                // Old rows are destroyed before new ones are added; null data skips this, so the
                // previous rows stay on screen.
                clearData();
                // With five global entries the podium gets 0 to 2 and rows get 3 and 4. With two
                // global entries, slot 2 is hidden and no rows are made. Daily mode with two
                // entries makes rows for 0 and 1.
                if (data.Count > 3 || _isDaily && data.Count > 0)
                {
                    for (int i = start; i < data.Count; i++)
                    {
                        setInfo(data[i]);
                    }
                }

                // The profile row is added after the list, so it appears last.
                if(clanProfile != null)
                {
                    setInfo(clanProfile);
                }
            }
        }

        public override ICarouselItem<GOClanMeta> Create(RectTransform parent)
        {
            // Items made by the carousel get the current mode and are tracked, so clearData
            // destroys them too.
            var item = clanPrefub.gameObject.InstantiateInParent<ClanLadderElement>(parent, false);
            item.SetEnvironment(_isDaily);
            _clans.Add(item);
            return item;
        }

        public void setInfo(GOClanMeta profile)
        {
            // Each row is a clone of the prefab placed under _otherItms, with its mode set before
            // its data.
            var dup = GUIUtils.dupe(clanPrefub);
            dup.transform.SetParent(_otherItms);
            dup.gameObject.SetActive(true);
            dup.SetEnvironment(_isDaily);
            dup.SetData(profile);
            _clans.Add(dup);
        }

        private void clearData()
        {
            if (_clans.Count > 0)
            {
                foreach (ClanLadderElement item in _clans)
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
                _clans.Clear();
            }
        }
    }
}
