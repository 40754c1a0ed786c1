/*
 * Small building icon nested in a region label. Awake gives each instance its own copy of
 * _labelMaterial, so setting the shield colour affects only this icon. update hides the icon when
 * there is no building data or the region is locked. Otherwise it colours the shield and chooses
 * the sprite with the same lock, reward and ownership priority as the full building label, then
 * activates the icon.
 */
using Common;
using Game.MapObjects.Data;
using GameGUI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    public class PvPBuildingMini : MonoBehaviour
    {
        [SerializeField] private Material _labelMaterial;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _iconBackground;
        [SerializeField] private Sprite _rewardSprite;
        [SerializeField] private Sprite _ownerSprite;
        [SerializeField] private Sprite _notOwnerSprite;
        
        private void Awake()
        {
            _iconBackground.material = Instantiate(_labelMaterial);
        }

        public void update(MapObject dataObj, MapObjectRegion.State regionState)
        {
            // A locked region hides both mini icons whatever the building's own state is, so the
            // building data is not even cast.
            if (dataObj == null || regionState == MapObjectRegion.State.Locked)
            {
                gameObject.SetActive(false);
                return;
            }
            var data = (MapObjectPvPBuilding)dataObj;
            var color = data.state == MapObjectPvPBuilding.State.Locked
                ? GUIConstant.ColorPaltry
                : data.hasReward
                    ? GUIConstant.ColorAttention
                    : data.state == MapObjectPvPBuilding.State.UserIsOwner
                        ? GUIConstant.ColorInfo
                        : GUIConstant.ColorWarning;
            // This writes the colour straight to the shader property on the copied material rather
            // than going through a shared colorize helper.
            _iconBackground.material.SetColor(ShaderCachedProperties._ShieldColor, color);
            _icon.sprite = data.hasReward
                ? _rewardSprite
                : data.state == MapObjectPvPBuilding.State.UserIsOwner
                    ? _ownerSprite
                    : _notOwnerSprite;
            // Re-activating is needed because an earlier call may have hidden the object.
            gameObject.SetActive(true);
        }
    }
}
