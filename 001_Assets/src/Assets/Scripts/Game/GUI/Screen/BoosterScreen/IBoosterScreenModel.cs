/*
 * Booster model that looks up an inventory hero by id and opens a booster by id or by wrapper.
 * Opening reports through success and error callbacks instead of return values.
 */
using System;
using Data.GameObjects;
using Game;

namespace GameGUI.Screens {
    public interface IBoosterScreenModel : IServerModel, IDisposable {
        PlayerHero heroFromInventory(string heroId);
        void openBooster(string boosterId,
            Action<BoosterWrapper> onDone,
            Action<string> onError
        );
        void openBooster(BoosterWrapper booster,
            Action<BoosterWrapper> onDone,
            Action<string> onError
        );
        BoosterWrapper getBoosterWrapper(string boosterId);
    }
}
