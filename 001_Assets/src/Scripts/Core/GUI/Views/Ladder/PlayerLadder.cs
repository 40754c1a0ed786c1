/*
 * Renders the player leaderboard the same way as the clan ladder. PlayerLadderElement draws one
 * row: it highlights the current player, shows the rank only when positive, shows a marker icon
 * when negative, and in daily mode shows the power change with a tooltip. PlayerLadderView fills
 * three podium slots in global mode and cloned rows for the rest. It passes the current player id
 * and mode into each element before SetData. Earlier rows are destroyed before new ones are added,
 * and the player's own profile is added last when given.
 */
using System.Collections.Generic;
using Data.GameObjects;
using GameGUI.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Ladder
{
    public class PlayerLadderElement : PersonElement<GOUserInfoWrapper>
    {
        [SerializeField]
        private Text position;
        [SerializeField]
        private Image positionImg;
        [SerializeField]
        private Image myPositionIcon;

        private bool _isDaily;

        /// <summary>
        /// Stores the daily flag, then passes the player id to the base overload.
        /// </summary>
        public void SetEnvironment(string userID, bool isDaily)
        {
            _isDaily = isDaily;
            SetEnvironment(userID);
        }

        public override void SetData(GOUserInfoWrapper data)
        {
            base.SetData(data);
            // The row's id comes from Data, set by base.SetData.
            id = Data.id;
            setUserInfo(Data);
            if (position != null)
            {
                position.text = Common.PositionFormatter.FormatPosition(data.data.position);
                // A position of -1, meaning a player outside the list, hides the rank text, and
                // the icon below is shown instead.
                position.gameObject.SetActive(data.data.position > 0);
            }
            setCustomback();
            if (positionImg != null)
            {
                // Uses the action color when this row belongs to the current player.
                positionImg.color = playerId == Data.id ? GUIConstant.ColorAction : GUIConstant.ColorInfo;
            }
            if (myPositionIcon != null)
            {
                myPositionIcon.gameObject.SetActive(data.data.position < 0);
            }

            if (_isDaily)
            {
                // Only positive deltas get a "+" prefix. Other values are formatted as they are,
                // so -300 relies on formatNumber for its minus sign, and 0 shows with no sign.
                power.text = (data.power_delta > 0 ? "+" + GUIUtils.formatNumber(data.power_delta) : GUIUtils.formatNumber(data.power_delta));
                powerIcon.onClick.RemoveAllListeners();
                powerIcon.onClick.AddListener(delegate
                {
                    Tooltip.show("collection_power_change", powerIcon);
                });
            }
            else
            {
                power.text = GUIUtils.formatNumber(data.data.power);
            }
        }
    }

    public class PlayerLadderView : UserView<PlayerLadderElement, GOUserInfoWrapper>
    {
        [SerializeField]
        private PlayerLadderElement[] _specItms;

        [SerializeField]
        private RectTransform _otherItms;

        private List<PlayerLadderElement> _playerList = new List<PlayerLadderElement>();

        private bool _isDaily;

        public bool isDaily
        {
            set
            {
                _isDaily = value;
                // Hides the podium container in daily mode, reached through the first slot's
                // parent.
                _specItms[0].transform.parent.gameObject.SetActive(!_isDaily);
            }
        }

        public void SetupPoolItem(List<GOUserInfoWrapper> data, GOUserInfoWrapper userProfile)
        {
            int start = 0;
            if (data != null)
            {
                if (!_isDaily)
                {
                    // In global mode rows start after the three podium entries.
                    start = 3;
                    if(data.Count > 0)
                    {
                        _specItms[0].gameObject.SetActive(true);
                        _specItms[0].SetEnvironment(_playerState.instance.id, _isDaily);
                        _specItms[0].SetData(data[0]);
                    }
                    else
                    {
                        _specItms[0].gameObject.SetActive(false);
                    }

                    if (data.Count > 1)
                    {
                        _specItms[1].gameObject.SetActive(true);
                        _specItms[1].SetEnvironment(_playerState.instance.id, _isDaily);
                        _specItms[1].SetData(data[1]);
                    }
                    else
                    {
                        _specItms[1].gameObject.SetActive(false);
                    }

                    if (data.Count > 2)
                    {
                        _specItms[2].gameObject.SetActive(true);
                        _specItms[2].SetEnvironment(_playerState.instance.id, _isDaily);
                        _specItms[2].SetData(data[2]);
                    }
                    else
                    {
                       _specItms[2].gameObject.SetActive(false);
                    }
                }
                clearData();
                // Eight global entries give podium 0 to 2 and rows 3 to 7. Daily mode with one
                // entry gives a single row.
                if (data.Count > 3 || _isDaily && data.Count > 0)
                {
                    for (int i = start; i < data.Count; i++)
                    {
                        setInfo(data[i]);
                    }
                }
                if (userProfile != null)
                {
                    setInfo(userProfile);
                }
            }
        }

        public override ICarouselItem<GOUserInfoWrapper> Create(RectTransform parent)
        {
            var item = userPrefab.gameObject.InstantiateInParent<PlayerLadderElement>(parent, false);
            // Carousel-made items are tracked, so clearData destroys them on the next refresh.
            item.SetEnvironment(_playerState.instance.id, _isDaily);
            _playerList.Add(item);
            return item;
        }

        public void setInfo(GOUserInfoWrapper profile)
        {
            var dup = GUIUtils.dupe(userPrefab);
            dup.transform.SetParent(_otherItms);
            dup.gameObject.SetActive(true);
            dup.SetEnvironment(_playerState.instance.id, _isDaily);
            // Cloned rows get a wider profile and skip the user clan settings; podium slots are
            // not changed this way.
            dup.profileView.width = 1000f;
            dup.profileView.updateWidth();
            dup.profileView.profileShowSettings.ignoreUserClanSettings = true;
            dup.SetData(profile);
            _playerList.Add(dup);
        }

        private void clearData()
        {
            if (_playerList.Count > 0)
            {
                foreach (PlayerLadderElement item in _playerList)
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
                _playerList.Clear();
            }
        }
    }
}
