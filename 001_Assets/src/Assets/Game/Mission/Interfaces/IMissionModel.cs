/*
 * Wraps one GOMission, which initModel sets. missionAction sends an episode and action pair, and
 * finish, cancel and shutdown close it. Events pass the model with string lists of changed, newly
 * active or finished episodes.
 */
namespace Game.Mission {
    using System;
    using System.Collections.Generic;

    using Data.GameObjects;



    public interface IMissionModel {
        GOMission mission { get; }
        event Action<IMissionModel, List<string>> onEpisodesChanged;
        event Action<IMissionModel, List<string>> onNewActiveEpisodes;
        event Action<IMissionModel, List<string>> onFinishedEpisodesChanged;
        event Action onShutdown;
        void initModel(GOMission mission);
        void shutdown();
        void missionAction(string episode, string action);
        void missionFinish();
        void missionCancel();
        bool isSubmission();
        bool isSubmission(string baseMissionName);
    }
}
