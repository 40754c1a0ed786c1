using Data.Battle;
using Data.GameObjects;
using GameGUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Группа окна тактик: тактика (иконка по уровню = число героев с ней) и имена героев команды с этой тактикой.
/// </summary>
public class TacticsWindowGroup : MonoBehaviour
{
	[SerializeField]
	private TacticIcon _icon;
	[SerializeField]
	private Text _levelText;
	[SerializeField]
	private Text _heroesText;

	public BattleTacticExtension tactic { get; private set; }
	public int heroesCount { get; private set; }

	public void init(BattleTacticExtension tacticData, GOHero[] heroes, Sprite[] tacticSprites)
	{
		tactic = tacticData;
		heroesCount = heroes.Length;
		_icon.setIconsCache(tacticSprites);
		_icon.show(tacticData.TacticName, tacticData.Level);
		_levelText.text = tacticData.Level.ToString();

		var names = new string[heroes.Length];
		for (int i = 0; i < heroes.Length; i++)
		{
			names[i] = heroes[i].HeroName;
		}
		_heroesText.text = string.Join(", ", names);
	}
}
