/*
 * Shows one requirement row in a news card. The text is the localized requirement entity formatted
 * with the required value, and the icon shows done when the player's level or total hero weight
 * reaches that value. Any other entity always shows the not-done icon.
 */
using Game.Quest;
using Game.Requirements;
using StringInject;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game;

namespace GameGUI.Windows.NewsFeed
{
    public class RequirementTextDone : GUIView
    {
        #region Unity editor fields

        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Sprite _doneImage;
        [SerializeField]
        private Sprite _dontDoneImage;
        [SerializeField]
        private TextMeshProUGUI _text;

        #endregion

        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

        public void init(Requirement req)
        {
            localization.translate(req.entity, _text);
            _text.format(req.value);

            var isDone = false;
            var playerState = _playerState.instance.state;
            // For example, a level requirement of 10 with player level 12 counts as done.
            switch (req.entity)
            {
                case Requirement.Entity.level:
                    isDone = (playerState.level >= req.value);
                    break;
                case Requirement.Entity.total_hero_weight:
                    isDone = (playerState.heroes.total_hero_weight >= req.value);
                    break;
            }

            _icon.sprite = isDone ? _doneImage : _dontDoneImage;
        }
    }
}
