/*
 * Keeps a list of GUITimerSettings and drives one coroutine through the home thread helper. Once
 * per frame, the coroutine writes each timer's text, drops timers whose fields are gone and fires
 * onComplete for finished countdowns. createUpdateTimer starts the coroutine only when none is
 * running; the coroutine ends and clears _running as soon as the list is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

namespace GameGUI {
    // Обновляет тексты таймеров (GUITimerSettings) раз в кадр, пока есть таймеры; по окончании зовёт onComplete
    public class GUITimer : IGUITimer {
        private readonly IHomeThreadHelper _homeThread;
        private readonly List<GUITimerSettings> _timers = new List<GUITimerSettings>();
        private bool _running;

        public GUITimer(IHomeThreadHelper homeThread) {
            _homeThread = homeThread;
        }

        // таймер для поля заменяет прежний таймер этого поля
        public void createUpdateTimer(GUITimerSettings settings) {
            // A null field reference matches nothing, because sameField needs a non-null field.
            _timers.RemoveAll(timer => timer.sameField(settings.text) || timer.sameField(settings.textTMPro));
            _timers.Add(settings);
            // Shown at once so the text is correct before the first frame tick.
            settings.show(DateTime.UtcNow);

            if (_running)
                return;

            _running = true;
            _homeThread.executeCoroutine(updateCoroutine());
        }

        public void tryRemoveTimer(Text textField) {
            _timers.RemoveAll(timer => timer.sameField(textField));
        }

        public void tryRemoveTimer(TextMeshProUGUI textField) {
            _timers.RemoveAll(timer => timer.sameField(textField));
        }

        private IEnumerator updateCoroutine() {
            while (_timers.Count > 0) {
                // Waits a frame first, since createUpdateTimer has just written the text.
                yield return null;

                var now = DateTime.UtcNow;
                // Iterates a copy because timers are removed inside the loop and onComplete may
                // add new ones.
                foreach (var timer in _timers.ToArray()) {
                    // поле уничтожено вместе с окном
                    if ((timer.text == null && timer.textTMPro == null)) {
                        _timers.Remove(timer);
                        continue;
                    }

                    timer.show(now);

                    if (!timer.isCompleted(now))
                        continue;

                    // Removed before onComplete so the callback can set a new timer on the same
                    // field; the running coroutine picks that timer up.
                    _timers.Remove(timer);
                    if (timer.onComplete != null)
                        timer.onComplete();
                }
            }

            _running = false;
        }
    }
}
