using Data.GameObjects;
using Game.Auxiliary;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	// Помощники, берущие настройки из GUIConstant: порядок канвасов, стандартные кнопки
	public static partial class GUIUtils
	{
		public static void sort(this Canvas canvas, GUIConstant.Sorting sorting)
		{
			canvas.overrideSorting = true;
			canvas.sortingOrder = (int)sorting;
		}

		// стандартная кнопка (GUIConstant.ButtonPrefabPath) с фоном sprite и надписью text
		public static ButtonExtended createButton(Sprite sprite, string text)
		{
			var prefab = Resources.Load<GameObject>(GUIConstant.ButtonPrefabPath);
			var button = Object.Instantiate(prefab).GetComponent<ButtonExtended>();
			button.GetComponent<Image>().sprite = sprite;

			var label = button.GetComponentInChildren<Text>(true);
			if (label != null)
				label.text = text;

			var labelTMPro = button.GetComponentInChildren<TextMeshProUGUI>(true);
			if (labelTMPro != null)
				labelTMPro.text = text;

			return button;
		}

		// материал - копия (Clone/Instance), которую можно уничтожить
		public static bool checkMaterialIsCloneOrInstance(this Material material)
		{
			return GOUtils.checkMaterialIsCloneOrInstance(material);
		}

		// материал портрета по редкости героя: эпическим - свой материал с маской подсветки <спрайт>_highlight
		public static void setRarityMaterial(Image image, GOHeroRarity rarity, string spritesFolder)
		{
			bool epic = rarity == GOHeroRarity.epic;
			image.material = Object.Instantiate(epic ? GUIConstant.Materials.portraitEpic : GUIConstant.Materials.portrait);
			if (epic)
			{
				string path = GUIConstant.spritePathBundles(spritesFolder, image.sprite.name + "_highlight");
				var mask = TheGame.ioc.getClass<IResourceManager>().getResource<Texture>(path);
				image.material.SetTexture(ShaderCachedProperties._MaskTex, mask);
			}
		}

		// аватар (спрайт из GUIConstant.getAvatar) в текстуру _AvatarTex материала иконки
		public static void setMaterialAvatar(Material material, string avatar)
		{
			material.SetTexture(ShaderCachedProperties._AvatarTex, GUIConstant.getAvatar(avatar).texture);
		}

		// плашка-лента цвета colorSet (GUISettings.splashColors): своя копия материала ленты
		public static void setRibbonMaterial(Image ribbon, SplashColorSet colorSet)
		{
			if (!ribbon.material.checkMaterialIsCloneOrInstance())
				ribbon.material = UnityEngine.Object.Instantiate(GUIConstant.Materials.ribbonBack);

			if (GUIConstant.settings.splashColors.Count > (int)colorSet)
			{
				LabelColorSet colors = GUIConstant.settings.splashColors[(int)colorSet];
				ribbon.material.SetColor(ShaderCachedProperties._StrokeColor, colors.strokeColor);
				ribbon.material.SetColor(ShaderCachedProperties._ShieldColor, colors.shieldColor);
			}
		}

		// награда в окне предложения: картинка в масштабе из GUIConstant.BoosterScale по id награды (премиум - большой пачкой, если bigPremPack)
		public static void setParametersRewardItemsOffer(RewardItem item, RewardCustomParams parameters)
		{
			string key = item.type == Recompense.premium && parameters.bigPremPack ? "premium_big" : item.itemId;
			float scale;
			if (parameters.useImageScale && GUIConstant.BoosterScale.TryGetValue(key, out scale))
				item.image.transform.localScale = Vector3.one * scale;
		}
	}
}
