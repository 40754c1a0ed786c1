/*
 * Base for carousel views of clan elements; subclasses supply Create. In Awake it gives the shared
 * item prefab a ClanInfoView, loaded under _clanInfoGO, if the prefab has none yet. The null check
 * stops a second view from loading another widget into a prefab that already has one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    public abstract class ClanView<ItemType, ItemDataType> : MonoBehaviour, ICarouselFactory<ItemDataType>
        where ItemType : ClanElement
        where ItemDataType : class
    {
        [SerializeField]
        protected ItemType clanPrefub;

        [SerializeField]
        private GameObject _clanInfoGO;

        public abstract ICarouselItem<ItemDataType> Create(RectTransform parent);

        public void Awake()
        {
            addClanInfo();
        }

        private void addClanInfo()
        {
            if (clanPrefub.clanInfo == null)
            {
                ClanInfoView clanInfo = TheGame.ioc.getClass<IGUILoader>().loadWidget<ClanInfoView>(_clanInfoGO.transform);
                clanPrefub.clanInfo = clanInfo;
            }
        }
    }
}
