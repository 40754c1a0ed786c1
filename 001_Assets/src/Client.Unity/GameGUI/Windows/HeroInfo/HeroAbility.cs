/*
 * Shows one hero ability row: the icon with its tint, a localized name under the hero/ability/ key
 * prefix, and the extra-ability marker. attachPopup stores the context objects and wires a button,
 * adding one if the object lacks it, so a click opens a tooltip keyed by the ability name with
 * those objects as injections. showAbility and attachPopup both set the ability name, so when an
 * ability object is passed the later call decides it.
 */
using Data.GameObjects;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.HeroInfo
{
	// Умение героя в окне героя: иконка, название; по нажатию - подсказка с параметрами умения и героя
	public class HeroAbility : MonoBehaviour
	{
		private const string LocState = "hero/ability/";

		[SerializeField] private Image _icon;
		[SerializeField] private Text _name;
		[SerializeField] private GameObject _extra;

		private readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();

		private string _abilityName;
		private object[] _injections;

		public void showAbility(Sprite icon, string abilityName, Color color, bool extraAbility)
		{
			_abilityName = abilityName;
			_icon.sprite = icon;
			_icon.color = color;
			_name.text = _localization.instance.localizedOrKey(LocState + abilityName + "/name");
			_extra.SetActive(extraAbility);
		}

		// data - умение (GOHeroAbility) и герой (GOHero), по отдельности или массивом
		public void attachPopup(params object[] data)
		{
			// A lone array argument is unwrapped, so attachPopup(arr) and attachPopup(a, b) give
			// the same list: one object[] {ability, hero} becomes two items.
			_injections = data.Length == 1 && data[0] is object[] ? (object[])data[0] : data;
			var ability = find<GOHeroAbility>(_injections);
			if (ability != null)
			{
				_abilityName = ability.AbilityName;
			}

			var button = gameObject.getOrAddComponent<Button>();
			// Clearing first keeps repeated attachPopup calls from opening several tooltips per
			// click.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(showTooltip);
		}

		private void showTooltip()
		{
			Tooltip.show(new Tooltip.Settings(gameObject, LocState + _abilityName, null, _injections), transform);
		}

		private static T find<T>(object[] data) where T : class
		{
			foreach (var item in data)
			{
				if (item is T)
				{
					return (T)item;
				}
			}
			return null;
		}
	}
}
