/*
 * Server model for a timed hero-task event that reports duration, time left, availability and
 * whether a claim is possible. It prepares a pair of heroes by id, sends the pair, and skips or
 * claims the task. Its events cover updates, claims, the event's end and pair preparation.
 */
namespace Game.HeroTaskEvent {
    using System;
    using System.Collections.Generic;

    using Data.GameObjects;
    using GameGUI.Windows.Events;
    using Inventory;
    using Requirements;

    public interface IEventHeroTaskModel : IServerModel, IRequirementExtractor, IDisposable {
        event Action onEventUpdate;
        event Action onSendUpdate;
        event Action onEventClaim;
        event Action onEventEnd;
        event Action<List<EventCardProbabilityData>, int, float> onPairPrepare;

        long duration { get; }
        bool isEventActive();
        bool isClaimAvalible();
        bool isEventAvailable();
        long getTimeLeft();

        void preparePair(string hero_1, string hero_2);
        void sendPair();
        void skipHeroTask();
        void claimHeroTask();
    }
}
