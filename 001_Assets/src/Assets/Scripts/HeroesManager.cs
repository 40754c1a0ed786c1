/*
 * Owns the scene instances of a battle's heroes, parented under this object and kept in a list
 * whose index is the id the getters take. Heroes load through the lazily injected resource
 * factory, are hidden as soon as they are added, and become active again only when fetched by id
 * or name. createHeroes destroys the previous set first. DestroyImmediate, unlike Destroy, also
 * works in the editor, where ExecuteInEditMode lets this run.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class HeroesManager : MonoBehaviour, Game.Battle.IHeroesManager
{
    LazyInjection<Game.IResourcesObjectFactory> _resourceFactory = new LazyInjection<Game.IResourcesObjectFactory>();
    List<HeroController> _heroes = new List<HeroController>();

    public int heroesCount { get { return _heroes.Count; } }

    public void createHeroes(Data.GameObjects.GOHero[] heroes)
    {
        deleteHeroes();
        _heroes = new List<HeroController>();

        HeroController hero = null;
        for (int i = 0; i < heroes.Length; i++)
        {
            hero = addHero(heroes[i].ModelName, heroes[i].EnhanceLevel);
            setWeapons(hero, heroes[i].Weapon);
            hero.setEnhance(heroes[i].EnhanceLevel);
        }
    }

    public HeroController addHero(string heroName, int enhanceLevel)
    {
        HeroController hero = _resourceFactory.instance.loadObject( Game.ResourceType.Hero, heroName).GetComponent<HeroController>();
        hero.setEnhance(enhanceLevel);
        hero.name = heroName;

        _heroes.Add(hero);
        hideHero(hero);
        return hero;
    }

    public void setWeapons(HeroController hero, string weapons)
    {
        hero.setWeapons(weapons);
    }

    public void changeWeaponsVisible(HeroController hero, bool visibleRight, bool visibleLeft)
    {
        hero.changeWeaponVisible(visibleRight, visibleLeft);
    }

    public void deleteHeroesWithGameObjects()
    {
        // Destroys every child of this transform, including any not in the list, walking backwards
        // because each immediate destroy shifts the remaining child indices.
        for (int i = this.transform.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(this.transform.GetChild(i).gameObject);
        }
        _heroes.Clear();
    }

    public void deleteHeroes()
    {
        for (int i = _heroes.Count - 1; i >= 0; i--)
        {
            DestroyImmediate(_heroes[i].gameObject);
        }
        _heroes.Clear();
    }

    public void hideHero(int id)
    {
        hideHero(_heroes[id]);
    }

    public void hideAllHeroes()
    {
        for (int i = 0; i < _heroes.Count; i++)
        {
            hideHero(i);
        }
    }

    /// <summary>
    /// Fetching a hero also activates it, and a negative id throws from List.
    /// </summary>
    public HeroController getHero(int id)
    {
        if(_heroes.Count > id)
        {
            _heroes[id].gameObject.SetActive(true);
            return _heroes[id];
        }
        return null;
    }

    public HeroController getHero(string heroName)
    {
        HeroController hero = null;
        for (int i = 0; i < _heroes.Count; i++)
        {
            // The first hero whose name matches and that still has child transforms is returned;
            // null when none qualifies.
            if (_heroes[i].heroName == heroName && _heroes[i].transform.childCount > 0)
            {
                hero = _heroes[i];
                hero.gameObject.SetActive(true);
                break;
            }
        }
        return hero;
    }

    public int getHeroId(HeroController hero)
    {
        return _heroes.IndexOf(hero);
    }

    /// <summary>
    /// The hero is reparented to this manager, moved to its origin and deactivated, so it stays
    /// hidden until a getter activates it.
    /// </summary>
    void hideHero(HeroController hero)
    {
        hero.transform.SetParent(this.transform);
        hero.hideHero();
        hero.transform.localPosition = Vector3.zero;
        hero.gameObject.SetActive(false);
    }

}
