/*
 * Fills one tournament battle row: an attack or defend icon, left and right backgrounds coloured
 * by the result, a localized upper-case win or lose label and two profile views. The profile
 * widgets are created on the first update and reused afterwards. The left one becomes the second
 * child and the right one the last.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Auxiliary;

namespace GameGUI.Windows.Tournament
{
    public class TournamentBattle : MonoBehaviour
    {
        [SerializeField]
        private Image _backgroundLeft;
        [SerializeField]
        private Image _backgroundRight;
        [SerializeField]
        private Image _battleTypeImage;
        [SerializeField]
        private TMPro.TextMeshProUGUI _battleResultText;
        [SerializeField]
        private Sprite _attackSprite;
        [SerializeField]
        private Sprite _defendSprite;

        private ProfileView _profileLeft;
        private ProfileView _profileRight;

        public void update(TournamentBattleInfo data, string activityId, UserWrapper self, UserWrapper other)
        {
            gameObject.SetActive(true);

            _battleTypeImage.sprite = data.type == TournamentBattleInfo.BattleType.attack ? _attackSprite : _defendSprite;
            // Defending turns the backgrounds' parent half a turn around Z; attack resets it to
            // zero so a reused row does not keep the turn.
            _backgroundLeft.transform.parent.localEulerAngles = data.type == TournamentBattleInfo.BattleType.attack ? Vector3.zero : new Vector3(0, 0, 180);
            
            updateColors(data.result);
            updateProfiles(self, other, activityId);

            // The label is translated into _battleResultText first, so the upper-casing must come
            // after it.
            GetComponent<GUILocalized>().translate(data.result ? "win" : "lose", _battleResultText);
            _battleResultText.text = _battleResultText.text.ToUpper();
        }

        void updateColors(bool result)
        {
            var tMesh = _battleResultText;
            var img = _battleTypeImage;
            // A loss uses DifficultyColors[2] for text and icon; win and loss swap the two
            // background colours.
            var color = result ? Color.white : GUIConstant.DifficultyColors[2];

            tMesh.color = color;
            img.color = color;
            _backgroundLeft.color = result ? GUIConstant.ColorAction : GUIConstant.ColorInfo;
            _backgroundRight.color = result ? GUIConstant.ColorInfo : GUIConstant.ColorAction;
        }

        void updateProfiles(UserWrapper self, UserWrapper other, string activityId)
        {
            // A null left profile marks the first call, and both widgets are loaded together.
            if (_profileLeft == null)
                loadProfileWidgets();

            _profileLeft.update(self.userId, activityId, false);
            _profileRight.update(other.userId, activityId, false);
        }

        void loadProfileWidgets()
        {
            _profileLeft = ProfileView.load(transform);
            _profileLeft.transform.SetSiblingIndex(1);
            _profileLeft.init(100, null, false);

            _profileRight = ProfileView.load(transform);
            _profileRight.transform.SetAsLastSibling();
            _profileRight.init(100, null, false);
        }
    }
}
