/*
 * Shows one treasure-hunt log entry in a carousel: the event level, portraits of the team used and
 * the player's profile, laid out inside a localized sentence. Each Init destroys what the previous
 * Init built before rebuilding, so a second Init on the same item does not duplicate portraits or
 * text pieces.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.TreasureHunt {

    public class TreasureHuntLogItemData {
        public readonly string ident;
        public readonly GOTreasureHuntLogItem data;
        public readonly TreasureHuntEventWrapper wrapper;
        /// <summary>
        /// A null entry leaves ident and wrapper null.
        /// </summary>
        public TreasureHuntLogItemData(GOTreasureHuntLogItem _data) {
            data = _data;
            if(data != null) {
                ident = data.ident;
                wrapper = new TreasureHuntEventWrapper(ident);
            }
        }
    }

    public class TreasureHuntLogItem : GUIView, ICarouselItem<TreasureHuntLogItemData> {
        [SerializeField]
        ProfileView _profileView;
        [SerializeField]
        UnityEngine.UI.Text _text;
        [SerializeField]
        UnityEngine.UI.Text _ident;

        [SerializeField]
        private HeroSmallPortrait _portratePrefab;
        [SerializeField]
        private GameObject _team;
		[SerializeField]
		private GameObject _space;

        private LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();
        private LazyInjection<IUsersLibrary> _usersLibrary = new LazyInjection<IUsersLibrary>();

        private HorizontalLayoutGroup _layoutGroup;
        private List<Text> _additionalTexts = new List<Text>();

        protected override void Awake() {
            base.Awake();

            _layoutGroup = gameObject.GetComponent<HorizontalLayoutGroup>();
        }

        public void Dispose() {
        }

        public TreasureHuntLogItemData Data {
            get;
            set;
        }

        public RectTransform Rect {
            get { return transform as RectTransform; }
        }

        public void Init(TreasureHuntLogItemData data) {
            Data = data;

            // Portraits and extra text pieces from the last Init are destroyed immediately, so
            // they are gone before the new ones are laid out.
            _team.transform.destroyChildren(true);
            for (int i = 0; i < _additionalTexts.Count; ++i)
                DestroyImmediate(_additionalTexts[i].gameObject);
            _additionalTexts.Clear();

            // Assumes the entry resolved to a template; its level is shown as the badge.
            _ident.text = Data.wrapper.template.level.ToString();

            for (int i = 0; i < Data.data.team.Count; i++) {
                var t = Data.data.team[i];
                var tmpPortIcon = _portratePrefab.gameObject.InstantiateInParent<HeroSmallPortrait>(_team.transform);
                var id = t.id;
                // Ids with more than two colon-separated parts use the third, so "a:b:c" becomes
                // "c"; shorter ids are used whole.
                var arr = id.Split(':');
                if(arr.Length > 2)
                    id = arr[2];
                var tmpHero = _goHeroFactory.instance.getHero(id, t.level, t.enhancement, 0, null, null, null);
                tmpPortIcon.initFrom(tmpHero);
            }
                
            var text = localization.localized(_text);

            injectObjects(text);

            _profileView.update(Data.data.user_id);

            // Rebuilt last, after all children are in place.
            _layoutGroup.updateLayout();
        }

        public void Clear() {
        }

        void injectObjects(string text) {
            // The returned text pieces are kept so the next Init can destroy them; the spacer is
            // then moved last so it stays at the row's end.
            List<Text> txts = GUIUtils.injectObjects(_text, text, new List<Transform>(){ _ident.transform.parent, _team.transform }, _profileView.transform.GetSiblingIndex());
            _additionalTexts.AddRange(txts);
            _space.transform.SetAsLastSibling();
        }
    }
}
