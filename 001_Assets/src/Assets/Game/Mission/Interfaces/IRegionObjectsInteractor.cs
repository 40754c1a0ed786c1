/*
 * Tracks the single map object currently being interacted with, starts an interaction at a
 * position or stops it, and raises an event for each.
 */
namespace Game.Mission {
    using System;

    using MapObjects.Data;

    using Data;



    public interface IRegionObjectsInteractor {
        event Action<MapObject> onInteracted;
        event Action<MapObject> onStoppedInteract;
        MapObject currentInteraction { get; }
        bool sceneObjectInteract(MapObject data, Position4D position);
        void stopInteraction();
    }
}
