/*
 * Shows queued notifications as toasts one at a time, each at an idle moment reported by the game
 * mode watcher. Each run peeks the shared queue's head, loads a toast under the global
 * notification container and marks a toast as showing. The item is dequeued and the next run
 * requested only when that toast raises onShown. When a toast is destroyed the others slide up a
 * slot, and disabling the container clears the showing flag and calls disableDestroy on each
 * child.
 */
using System;
using System.Collections.Generic;
using Game;
using Platform;
using UnityEngine;


namespace GameGUI.Notification
{
    internal class NotificationQueueWaiter : GameModeWatcherInstance
    {
        private readonly Queue<NotificationQueueItemData> _queue;
        private readonly IGUILoader _guiLoader;
        private bool _showing;

        public NotificationQueueWaiter(IGameModeWatcher gameModeWatcher, IGUILoader guiLoader, Queue<NotificationQueueItemData> queue)
            : base(gameModeWatcher)
        {
            _guiLoader = guiLoader;
            _queue = queue;
            // reset runs whenever the container is disabled, so a toast interrupted before raising
            // onShown does not leave _showing set.
            notificationQueue.gameObject.getOrAddComponent<DisablerWatcher>()
                .init(reset);
        }

        public override int order
        {
            get { return 11; }
        }

        private static Transform notificationQueue
        {
            get { return GUICanvasGlobalContainer.instance.notificationQueue; }
        }

        protected override bool needUpdates()
        {
            return _queue.Count > 0;
        }

        protected override bool momentCame()
        {
            // Only one toast is in flight at a time.
            return !_showing
                   && _gameModeWatcher.idleMoment();
        }

        protected override void onMomentCame()
        {
            var item = _guiLoader.loadWidget<NotificationQueueItem>(notificationQueue);
            // Peek rather than Dequeue: the item leaves the queue only once its toast raises
            // onShown, so an item whose toast never gets that far stays at the head and is shown
            // again.
            var data = _queue.Peek();
            _showing = true;
            item.onShown += () =>
            {
                _queue.Dequeue();
                _showing = false;
                runWhenPossible();
            };
            item.onDestroyed += moveQueueList;

            item.show(data);
        }
        
        private static void moveQueueList()
        {
            var items = notificationQueue.GetComponentsInChildren<NotificationQueueItem>();
            foreach (var item in items)
            {
                item.moveUp();
            }
        }

        private void reset()
        {
            _showing = false;
            foreach (Transform item in notificationQueue)
            {
                item.disableDestroy();
            }
        }
        
        private class DisablerWatcher : MonoBehaviour
        {
            private Action _OnDisable;

            public void init(Action OnDisable)
            {
                _OnDisable = OnDisable;
            }
            
            private void OnDisable()
            {
                _OnDisable();
            }
        }
    }
}
