/*
 * Server model for a PvP building whose type is settable. Preview, regroup, enhance and reward
 * claim each take a success callback and a string error callback, and the claim callback receives
 * the rewards.
 */
namespace Game.PvP.Building {
    using Data.GameObjects;
    using System;
    using Game.Auxiliary;

    public interface IPvPBuildingModel : IServerModel, IDisposable {
        event Action<string> onPvpBuildingStateChanged;
        string buildingType { get; set; }
        PvPBuildingWrapper lastState { get; }

        void pvpBuildingPreview(Action callback, Action<string> onError);
        void pvpBuildingRegroup(Action callback, Action<string> onError);
        void pvpBuildingEnhance(Action callback, Action<string> onError);
        void pvpBuildingClaimRewards(Action<RecompenseHelper> callback, Action<string> onError);
    }
}
