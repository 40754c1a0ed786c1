/*
 * Shows one hero slot requirement in the task preparation window and opens a requirement tooltip
 * when pressed. Call show before any press, because the tooltip uses the requirement that show
 * stored.
 */
using System.Linq;
using Data.GameObjects;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.HeroTask
{
	// Место под героя в окне подготовки задания: требование (редкость - цвет подложки, фракция - значок); по нажатию - подсказка о требовании
	public class HeroRequirementItem : MonoBehaviour
	{
		[SerializeField] private Image _back;
		[SerializeField] private Image _faction;
		[SerializeField] private Button _button;

		public HeroRequirement data { get; private set; }

		void Awake()
		{
			_button.onClick.AddListener(showTooltip);
		}

		public void show(HeroRequirement requirement)
		{
			data = requirement;
			_back.color = GUIConstant.settings.rarityColors(requirement.hero_rarity).rarityBackColor;

			bool withFaction = !requirement.anyFaction();
			_faction.gameObject.SetActive(withFaction);
			if (withFaction)
				_faction.sprite = GUIConstant._FactionSprites.FirstOrDefault(x => x.name == requirement.hero_faction);
		}

		private void showTooltip()
		{
			Tooltip.show(new Tooltip.Settings(Tooltip.Type.hero_requirement, data, gameObject), transform);
		}
	}
}
