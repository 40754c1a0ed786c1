/*
 * Moves the player camera between 4D positions either at once or animated. The animated move
 * defaults to one second, takes an optional completion callback and uses a screen anchor that
 * defaults to Center.
 */
namespace Game.Cameras {
    using System;

    using Data;



    public enum TargetScreenPosition {
        Center,
        Right,
        RightZoomed,
        Zoom
    }



    public interface IPlayerCamera {
        void animateChangePosition(
            Position4D newPosition,
            float time = 1f,
            Action onAnimateComplete = null,
            TargetScreenPosition anchor = TargetScreenPosition.Center) ;
        void clearChangedPosition();
        void setPosition(Position4D position);
        Position4D getPosition();
    }
}
