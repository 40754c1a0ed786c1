/*
 * Declares the clan hero request model. It starts a request for a hero and donates to a request
 * with a RecompenseHelper callback. It looks up active and completed requests and their donators
 * by a string and checks chat Messages. Three events report request, cooldown and completion
 * changes.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Data.GameObjects.Chat;
using Data.GameObjects.Clan;
using Game;
using Game.Auxiliary;
using Game.Chat;

namespace GameGUI.Windows.Clan
{
    public interface IRequestHeroModel : IServerModel
    {
        event Action onRequestCardChange;
        event Action onCooldownCardChange;
        event Action<string> onRequestCompleted;
        void initRequest(string hero_id);
        /// <summary>
        /// Active and completed lookups are separate methods, as are getMyDonators and
        /// getCompleteDonators.
        /// </summary>
        RequestData getRequestDataById(string requestId);
        RequestData getRequestCompleteDataById(string requestId);
        void donateHero(string request_id, Action<RecompenseHelper> onDone);
        /// <summary>
        /// Takes two Message values and an isNew flag.
        /// </summary>
        void checkRequestMessage(Message message, Message msg, bool isNew);
        bool avalibleRequest();
        List<PlayerHero> getHeroToRequests();
        List<GOClanRequest> getClanHeroRequests();
        List<GODonatorsInfo> getMyDonators(string requestId);
        List<GODonatorsInfo> getCompleteDonators(string requestId);
    }
}
