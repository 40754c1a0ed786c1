/*
 * List item for a site backed by a PvPBuildingTemplate, shown in the locked style. Awake sets the
 * paltry color once. setData labels the locked button: active wrappers get the unlock-level text
 * formatted with the level taken from the template's requirements, and others get the
 * unlock-region text. It then sets the name, description and title size, and loads the bundled
 * site sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform;
using GameGUI;
using Data.GameObjects;
using GameGUI.Widgets;
using Game.PvP.Building;

using TMPro;
using Game.Auxiliary;

namespace GameGUI.Windows.Sites
{
	public class SiteItemBuildingLocked : MonoBehaviour, ISiteView
	{
		[SerializeField]
		private TextMeshProUGUI _siteName;
		[SerializeField]
		private TextMeshProUGUI _siteDescription;
		[SerializeField]
		private Image _background;
		[SerializeField]
		private Image _siteImage;
		[SerializeField]
		private Button _lockedButton;

		[SerializeField]
		private RectTransform headRect;
		[SerializeField]
		private Image headBackImg;

		private readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
		private readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();

		private void Awake()
		{
			_background.color = GUIConstant.ColorPaltry;
			GUIUtils.updateTitleColor(headBackImg, GUIConstant.ColorPaltry);
		}

		public void setData(object wrapperObj)
		{
			var wrapper = wrapperObj as SiteWrapper;
			// The wrapper must be a SiteWrapper holding a PvPBuildingTemplate; otherwise later
			// member access throws.
			var data = wrapper.data as PvPBuildingTemplate;

			// The label is the first Text component found under the locked button.
			var _buttonLockedTxt = _lockedButton.GetComponentInChildren<Text>();
			if (wrapper.isActive)
			{
				_buttonLockedTxt.text = string.Format(_localization.instance.localizedOrKey("dialog/general/button/unlock_level"), Game.Requirements.RequirementsHelper.level(data.requirements));
			}
			else
			{
				_buttonLockedTxt.text = _localization.instance.localizedOrKey("dialog/general/button/unlock_region");
			}

			_siteName.text = wrapper.title;
			_siteDescription.text = wrapper.description;

			if (headRect != null)
			{
				GUIUtils.updateTitleSize(headRect, _siteName);
			}

			// The sprite id falls back to the site's own id when no inherited id is set.
			_siteImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Sites", string.IsNullOrEmpty(wrapper.inheritedBuildingId) ? wrapper.id : wrapper.inheritedBuildingId);
		}
	}
}
