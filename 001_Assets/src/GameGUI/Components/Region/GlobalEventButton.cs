/*
 * Shows a map event's countdown and, when locked, opens a requirements tooltip instead of
 * reporting the click. setData records the remaining seconds together with the real time they
 * arrived, and updateTime derives what is left from the real time elapsed since then. initTooltip
 * must be called before a locked click can show anything. lockMe and unlockMe toggle the lock
 * image through a LockableContainer created on the first lock.
 */
using System;
using System.Collections.Generic;
using Game.Requirements;
using GameGUI.Other;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    // Кнопка глобального события на карте (охота за сокровищами, наёмники, новости, задания героев):
    // показывает оставшееся время события; заблокированная - подсказку с требованиями события
    public class GlobalEventButton : MonoBehaviour, ILockableView
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _lock;
        [SerializeField] private Text _timeLeftText;
        [SerializeField] private Image _timeProgress;

        private readonly LazyInjection<IGUILoader> _guiLoader = new LazyInjection<IGUILoader>();

        private IRequirementExtractor _requirementExtractor;
        private Requirement.Entity[] _tooltipEntities;
        private long _timeLeft;
        private long _duration;
        /// <summary>
        /// realtimeSinceStartup at the moment setData ran; it is unaffected by time scale or pause.
        /// </summary>
        private float _timeSet;

        public event Action onSuccessClick;

        public LockableContainer locker { get; private set; }

        private void Awake()
        {
            _button.onClick.AddListener(click);
        }

        // extractor - откуда брать требования события, entities - какие из них показать в подсказке
        public void initTooltip(IRequirementExtractor requirementExtractor, params Requirement.Entity[] entities)
        {
            _requirementExtractor = requirementExtractor;
            _tooltipEntities = entities;
        }

        // timeLeft и duration - в секундах
        public void setData(long timeLeft, long duration)
        {
            _timeLeft = timeLeft;
            _duration = duration;
            _timeSet = Time.realtimeSinceStartup;
            updateTime();
        }

        public void lockMe(string lockedText, LockReason reason)
        {
            // The container is reused across locks but is re-initialised with the lock image each
            // time.
            locker = locker ?? new LockableContainer();
            locker.init(new[] { _lock.gameObject });
            locker.lockMe(lockedText: lockedText, reason: reason);
        }

        public void unlockMe()
        {
            locker.unlockNotNull();
        }

        private void Update()
        {
            // _timeLeft keeps the value given to setData and is never reduced. The countdown is
            // therefore recomputed every frame while that value is positive, and Math.Max holds
            // the display at 00:00:00 once it runs out.
            if (_timeLeft > 0)
                updateTime();
        }

        private void updateTime()
        {
            // Elapsed seconds are truncated by the cast; e.g. a timeLeft of 90061 after 1.7 s
            // gives 90060, shown as "1d 01:01".
            long left = Math.Max(0, _timeLeft - (long)(Time.realtimeSinceStartup - _timeSet));
            var span = TimeSpan.FromSeconds(left);
            _timeLeftText.text = span.Days > 0
                ? string.Format("{0}d {1:D2}:{2:D2}", span.Days, span.Hours, span.Minutes)
                : string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
            // Fraction of the time still left; e.g. 1800 of 3600 gives 0.5. A zero duration
            // empties the bar.
            _timeProgress.fillAmount = _duration > 0 ? (float)left / _duration : 0f;
        }

        private void click()
        {
            if (!locker.lockedNotNull())
            {
                if (onSuccessClick != null)
                    onSuccessClick();
                return;
            }

            if (_requirementExtractor == null)
                return;

            var requirements = _requirementExtractor.getRequirements();
            if (requirements == null)
                return;

            var injections = new List<object>();
            // Only the level and total_hero_weight entities add values; other entities are
            // ignored, and injection order follows the order of the entities.
            foreach (var entity in _tooltipEntities)
            {
                switch (entity)
                {
                    case Requirement.Entity.level:
                        injections.Add(requirements.level());
                        break;
                    case Requirement.Entity.total_hero_weight:
                        injections.Add(requirements.totalHeroWeightSimple());
                        break;
                }
            }

            // The tooltip is anchored on this object and filled with the collected values in
            // order.
            var settings = new Tooltip.Settings(gameObject, "event_requirements", name, injections.ToArray());
            var tooltip = _guiLoader.instance.loadPanel<Tooltip>(transform);
            tooltip.show(settings);
        }
    }
}
