/*
 * Fills a region dialog from map region data and shows it. The dialog has a title looked up
 * through localizedOrKey and completed/total lines for five kinds of progress. The enter button is
 * disabled for locked regions; pressing it raises onOk and then closes the dialog.
 */
using System;
using Data;
using Game.MapObjects.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    // Окно региона на глобальной карте: название и прогресс региона (основные квесты, побочные энкаунтеры,
    // хард-режим, корабли, сундуки); "Войти" - onOk и закрытие
    public class RegionInfoWindow : GUIDialog
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _mainQuests;
        [SerializeField] private Text _sideEncounters;
        [SerializeField] private Text _hardMode;
        [SerializeField] private Text _ships;
        [SerializeField] private Text _chests;
        [SerializeField] private Button _okButton;

        private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        public event Action onOk;

        protected override void Awake()
        {
            base.Awake();
            _okButton.onClick.AddListener(ok);
        }

        public void show(MapObjectRegion data)
        {
            _title.text = _localization.instance.localizedOrKey(LocPath.RegionObjects.RegionName(data.id));
            setProgress(_mainQuests, data.mainQuestsCompleted, data.mainQuestsCount);
            setProgress(_sideEncounters, data.sideEncountersCompleted, data.sideEncountersCount);
            setProgress(_hardMode, data.hardModeCompleted, data.hardModeCount);
            setProgress(_ships, data.shipsCompleted, data.shipsCount);
            setProgress(_chests, data.chestsCompleted, data.chestsCount);
            // Only Locked disables entering; any other state allows it.
            _okButton.interactable = data.state != MapObjectRegion.State.Locked;

            show();
        }

        private static void setProgress(Text text, int completed, int count)
        {
            // A kind with no items in the region hides its line; for example, 0 ships hides the
            // ships line, while 3 of 5 chests shows 3/5.
            text.gameObject.SetActive(count > 0);
            text.text = string.Format("{0}/{1}", completed, count);
        }

        private void ok()
        {
            if (onOk != null)
                onOk();
            // The dialog closes even when nothing is subscribed to onOk.
            close();
        }
    }
}
