/*
 * Shows one clan war's status. Exactly one of the active, won or lost views is enabled, the attack
 * button is clickable only while the war is active, and clicks are forwarded through onAttack.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    // Кнопка идущей клановой войны на карте: состояние войны, сколько игроков клана в бою, очки клана и противник
    public class ClanWarButton : MonoBehaviour
    {
        [SerializeField] private Button _attackButton;
        [SerializeField] private Text _playersCountText;
        [SerializeField] private Text _clanPointsText;
        [SerializeField] private Text _enemyClanText;
        [SerializeField] private GameObject _activeState;
        [SerializeField] private GameObject _winState;
        [SerializeField] private GameObject _loseState;

        public event Action onAttack;

        private void Awake()
        {
            _attackButton.onClick.AddListener(attack);
        }

        // state - война идёт (можно атаковать), win - исход законченной войны
        public void updateState(bool state, int playersCount, int clanPoints, bool win, Func<string> enemyClanTag)
        {
            // When state is true only the active view shows; when state is false, win decides
            // between the win and lose views.
            _activeState.SetActive(state);
            _winState.SetActive(!state && win);
            _loseState.SetActive(!state && !win);
            _attackButton.interactable = state;

            _playersCountText.text = playersCount.ToString();
            _clanPointsText.text = clanPoints.ToString();
            // enemyClanTag is invoked on every update, so the tag is read fresh each time; the
            // delegate itself must not be null.
            _enemyClanText.text = enemyClanTag();
        }

        private void attack()
        {
            if (onAttack != null)
                onAttack();
        }
    }
}
