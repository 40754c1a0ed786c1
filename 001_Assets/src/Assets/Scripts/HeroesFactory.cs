/*
 * Builds HeroController instances by loading a prefab whose path comes from the hero name,
 * instantiating it and applying the enhance level. createHeroes skips null entries, so the
 * returned array can be shorter than the input and its indices need not match the input's.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroesFactory : IHeroesFactory
{
    /// <summary>
    /// The name fills both placeholders, so "knight" gives "Heroes/knight/knight.prefab".
    /// </summary>
    private const string modelsResourcePath = "Heroes/{0}/{0}.prefab";
    Platform.IResourceManager _resourceManager;

    public HeroesFactory(Platform.IResourceManager resourceManager)
    {
        _resourceManager = resourceManager;
    }

    public HeroController[] createHeroes(Data.GameObjects.GOHero[] heroes)
    {
        var outHeroes = new List<HeroController>();
        for (var i = 0; i < heroes.Length; i++)
        {
            if (heroes[i] != null)
            {
                outHeroes.Add(createHero(heroes[i]));
            }
        }
        return outHeroes.ToArray();
    }

    public HeroController createHero(Data.GameObjects.GOHero hero)
    {
        return createHero(hero.HeroName, hero.EnhanceLevel);
    }

    public HeroController createHero(string heroName, int enhanceLevel)
    {
        GameObject instance = loadModel(heroName);

        // The prefab root must carry a HeroController, or the setEnhance call below fails on null.
        var heroController = instance.GetComponent<HeroController>();

        instance.gameObject.name = heroName;
        heroController.setEnhance(enhanceLevel);
        return heroController;
    }

    private GameObject loadModel(string modelName)
    {
        var path = string.Format(modelsResourcePath, modelName);
        var prefab = _resourceManager.getResource<GameObject>(path);
        var instance = GameObject.Instantiate(prefab);
        return instance;
    }
}
