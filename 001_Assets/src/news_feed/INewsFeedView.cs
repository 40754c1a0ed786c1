/*
 * Declares the NewsFeedFilter enum and the news feed dialog. The dialog holds clan info, offer
 * data and requirements per news subtype, shows a list through setData and raises claim and open
 * events.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using Game.Auxiliary;
using Game.Requirements;

namespace GameGUI.Windows.NewsFeed
{
    /// <summary>
    /// All is the default value 0.
    /// </summary>
    public enum NewsFeedFilter
    {
        All,
        Reward,
        NonReward
    }
    public interface INewsFeedView: IGUIDialog, IGUIView
    {
        Data.GameObjects.Clan.GOClanInfo clanInfo { get; }
        OfferData offerData { get; }
        Dictionary<GONewsSubtype, List<Requirement>> requirements { get; set; }
        event Action<NewsFeedInfoWrapper> onClaimClick;
        event Action<NewsFeedInfoWrapper> onOpenClick;

        void setData(List<NewsFeedInfoWrapper> data);

        /// <summary>
        /// Takes a string ident and the RecompenseHelper to show.
        /// </summary>
        void showClaim(string ident, RecompenseHelper recompense);

        /// <summary>
        /// Takes the GOClanInfo type that clanInfo returns; setOfferData likewise matches
        /// offerData.
        /// </summary>
        void setClanData(GOClanInfo clanInfo);

        void setOfferData(OfferData offerData);

        /// <summary>
        /// Takes the same NewsFeedInfoWrapper parameter as onClaimClick, and onOpenButtonClick
        /// matches onOpenClick.
        /// </summary>
        void onClaimButtonClick(NewsFeedInfoWrapper item);
        void onOpenButtonClick(NewsFeedInfoWrapper item);
    }
}
