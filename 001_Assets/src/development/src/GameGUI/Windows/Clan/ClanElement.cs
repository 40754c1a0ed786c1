/*
 * Fills one clan row in a list or carousel from a GOClanMeta. Separator rows only store the data
 * and return early. For clan rows, each optional UI part is updated only when it is assigned. The
 * player's own clan gets different colours from other clans.
 */
using System;
using Controls;
using Data.GameObjects.Clan;
using UnityEngine;
using UnityEngine.UI;
using Common;
using Game;
using GameGUI;

/// <summary>
/// Visual element of one clan
/// </summary>
public class ClanElement : ListViewItem<GOClanMeta>, ICarouselItem<GOClanMeta>, IDisposable
{
    public ClanInfoView clanInfo;
    [SerializeField] protected GUILocalized guiLocalized;
    [SerializeField] private Image elementBack;
    [SerializeField] private Text clanRaiting;
    [SerializeField] private Text clanPosition;
    [SerializeField] private Image positionImg;
    [SerializeField] private Image myPositionIcon;
    [SerializeField] private Button _ratingIcon;

    protected  LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();

    public GOClanMeta Data { get; set; }
    public RectTransform Rect { get { return (RectTransform) transform; } }
    
    /// <summary>
    /// Carousel entry point; it calls SetData so the list and carousel paths fill the row the same
    /// way.
    /// </summary>
    public void Init(GOClanMeta data)
    {
        SetData(data);
    }

    public override void SetData(GOClanMeta data)
    {
        Data = data;

        // A non-empty separatorStr marks a separator entry, and none of the clan fields are read
        // for it.
        if (!string.IsNullOrEmpty(data.separatorStr))
            return;
        
        if (clanPosition != null)
        {
            clanPosition.text = Common.PositionFormatter.FormatPosition(data.position);
            // The position label is shown only for positive positions. A negative position shows
            // the my-position icon below instead, and zero shows neither.
            clanPosition.gameObject.SetActive(data.position > 0);
        }
        
        if (positionImg != null)
        {
            positionImg.color = data.isPlayerClan ? GUIConstant.ColorAction : GUIConstant.ColorInfo;
        }
        
        if (myPositionIcon != null)
        {
            myPositionIcon.gameObject.SetActive(data.position <0);
        }

        if (_ratingIcon != null)
        {
            // Cleared first so that repeated SetData calls on the same element leave a single
            // tooltip handler.
            _ratingIcon.onClick.RemoveAllListeners();
            _ratingIcon.onClick.AddListener(() =>
            {
                GameGUI.Tooltip.show("clan_rating", _ratingIcon);
            });

            // The rating text is set only inside this branch, so it is filled only when the rating
            // icon is assigned.
            clanRaiting.text = GUIUtils.formatNumber(data.clanInfo.score, false);
        }

        clanInfo.update(data.clanInfo.id, data.clanInfo.name, data.clanInfo.avatar, data.clanInfo.size, false);
        if (elementBack != null)
        {
            elementBack.color = data.isPlayerClan ? GUIConstant.settings.listColors.BackListMy : GUIConstant.settings.listColors.BackListOther;
        }

        clanInfo.setLeagueInfo(data.clanInfo.league);
    }
    
    public void Clear()
    {
    }

    public void Dispose()
    {
    }
}   //  class ClanElement
