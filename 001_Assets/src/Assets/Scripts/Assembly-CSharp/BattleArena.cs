/// <summary>
/// Арены боя (имена сцен арен); All - любая арена
/// </summary>
public enum BattleArena
{
    All,
    Intro,
    Beach,
    Ship,
    AsianShip,
    GoldCave
}
