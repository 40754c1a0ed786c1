using UnityEngine;

/// <summary>
/// Layout shown for one category of the service scene
/// </summary>
public class CheatCategoryLayout : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector to one of the ServiceScene categories.
    /// </summary>
    public ServiceScene.CheatCategory Category;
}
