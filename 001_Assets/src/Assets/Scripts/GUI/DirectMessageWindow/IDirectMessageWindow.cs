/*
 * Contract for a message window shown with a title, text, reward and claim-button state. It raises
 * separate continue and claim click events, and changeButtonState switches the claim button after
 * it is shown.
 */
using Game;
using Game.Auxiliary;
using System;

namespace GameGUI {
    public interface IDirectMessageWindow {
        event Action onContinueClick;
        event Action onClaimClick;
        void animateRecompence(Server.Auxiliary.RecompenseHandle recompense);
        void show(string title, string msg, RecompenseHelper reward,
            bool isClaimButtonActive
        );
        void changeButtonState(bool isClaimButtonActive);
    }
}
