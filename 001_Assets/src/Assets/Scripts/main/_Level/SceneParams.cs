/*
 * Applies extra scene parameters given as one comma-separated string or as an array. The string
 * overload removes every space and splits on commas. Each piece then goes to setParameter, which
 * lowercases it and matches it against known names. The only name handled is the landmark entry,
 * which activates the object named Landmark if one is found.
 */
using UnityEngine;

/// <summary>
/// Additional parameters that can be attached to a scene
/// </summary>
public static class SceneParameters
{
    const string LandmarkParam = "landmark";
    const string LandmarkObjectName = "Landmark";

    /// <summary>
    /// Sets the parameters.
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    public static void setParameters(string parameters)
    {
        if (string.IsNullOrEmpty(parameters)) return;

        parameters = parameters.Replace(" ", string.Empty);

        setParameters(parameters.Split(','));
    }

    public static void setParameters(string[] parameters)
    {
        if (parameters == null || parameters.Length == 0) return;

        for (int i = 0; i < parameters.Length; i++)
        {
            setParameter(parameters[i]);
        }
    }

    public static void setParameter(string param)
    {
        if (string.IsNullOrEmpty(param)) return;

        // Matching is case-insensitive because the parameter is lowercased here; a name not listed
        // in the switch is ignored without error.
        param = param.ToLower();

        switch(param)
        {
            case LandmarkParam:
                GameObject landmarkGO = Platform.SceneUtils.objectByNameFromAll(LandmarkObjectName);
                if(landmarkGO != null)
                {
                    landmarkGO.SetActive(true);
                }
                break;
        }
    }
}
