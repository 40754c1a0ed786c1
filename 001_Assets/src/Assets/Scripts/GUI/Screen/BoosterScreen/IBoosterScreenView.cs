/*
 * View contract for the booster-opening screen. It presents a booster and then heroes, avatars or
 * cards, and reports position through showingIndex and showingCount. It exposes flags for
 * transition and upgrade-animation state. onAskClose is a settable delegate rather than an event,
 * so assigning it replaces any earlier handler.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Avatar;
using UnityEngine;
using Data.GameObjects;
using Server.Auxiliary;

namespace GameGUI.Screens
{
    public interface IBoosterScreenView
    {
        Action onAskClose { get; set; }

        event Action onContinue;
        event Action onCardEventContinue;

        int showingIndex { get; }
        int showingCount { get; }
        /// <summary>
        /// This property is write-only: the state is set as a string and cannot be read back.
        /// </summary>
        string continueButtonState { set; }
        bool continueButtonVisible { get; set; }
        /// <summary>
        /// closeButton is write-only as well: the view accepts the flag but exposes no getter.
        /// </summary>
        bool closeButton { set; }

        Vector3 chestRewardBlenderPosition { get; }

        bool isCurrentTransitionComplete { get; }

        bool upgradeAnimationsStarted { get; }
        bool upgradeAnimationsFinished { get; }

        void refreshPlayerHero(
            PlayerHero before, PlayerHero after, bool animateExp
        );

        void init();

        void toggleTitleCurrency(bool show);
        void presentBooster(BoosterParams boosterParams, Action onOpened);
        void presentHero(BoosterHero item);
        // отображаем всплывающее окно с полученным аватаром. Название и описание берем из темлейта.
        void presentAvatar(AvatarTemplate avatarTemplate, RecompenseHandle recompense);
        void lockStateClose(bool isLock);
        void openChest();
        void showCards(List<string> heroCards, int countRes);
        void startCardsAnimation();

        void clean();
        void close();
    }
}
