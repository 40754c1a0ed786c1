/*
 * Fills one person row under an expanded hero entry with fights and gold. It also loads a profile
 * widget for that person's id into the _profile slot.
 */
using TMPro;
using UnityEngine;
using Data.GameObjects;

namespace GameGUI.Windows.Mercenary {
    public class MercEndHolderItem : MonoBehaviour {
        [SerializeField] private GameObject _profile;
        [SerializeField] private TextMeshProUGUI _fight;
        [SerializeField] private TextMeshProUGUI _reward;

        public void initItem(MercEndPersonGO mercPersonGO) {
            _fight.text = mercPersonGO.fights.ToString();
            _reward.text = mercPersonGO.gold.ToString();
            // Each call loads a new ProfileView under _profile.
            ProfileView profile = TheGame.ioc.getClass<IGUILoader>().loadWidget<ProfileView>(_profile.transform);
            profile.update(mercPersonGO.id);
            gameObject.SetActive(true);
        }
    }
}
