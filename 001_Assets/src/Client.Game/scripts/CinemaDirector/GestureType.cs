/// <summary>
/// Жесты боя; имя жеста - имя его префаба (Free - случайный из CircleFree и ClickFree)
/// </summary>
public enum GestureType
{
    Click,
    Circle,
    MultiSelect,
    Free,
    CircleFree,
    ClickFree
}
