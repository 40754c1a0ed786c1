/// <summary>
/// Data holder with a single parent name string.
/// </summary>
public class PoolObjectData
{
    public string parentName;
}
