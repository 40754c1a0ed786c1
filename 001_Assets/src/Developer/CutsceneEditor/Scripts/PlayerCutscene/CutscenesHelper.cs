/*
 * Supplies lists for cutscene animation choices and trims asset paths to names relative to the
 * shots folder. getAllAnimations returns an empty animation array and type arrays holding only
 * DefaultTypeName.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static class CutscenesHelper
{
    public const string DefaultTypeName = "None";

    private const string AnimationsPath = "Assets/Resources/BattleScenes/Shots";

    public static string[] getAllAnimations(out string[] animTypes, out string[] activeHeroTypes)
    {
        List<string> animList = new List<string>();
        List<string> animTypesList = new List<string>() { DefaultTypeName };
        List<string> activeHeroTypesList = new List<string>() { DefaultTypeName };
        animTypes = animTypesList.ToArray();
        activeHeroTypes = activeHeroTypesList.ToArray();
        return animList.ToArray();
    }

    /// <summary>
    /// Keeps the text after the folder and its separator up to the last dot:
    /// "Assets/Resources/BattleScenes/Shots/Intro/Hit.anim" gives "Intro/Hit".
    /// </summary>
    static string editPathStr(string path)
    {
        int start = path.LastIndexOf(AnimationsPath) + AnimationsPath.Length + 1;
        int end = path.LastIndexOf('.');
        string result = path.Substring(start, end - start);
        return result;
    }
}
