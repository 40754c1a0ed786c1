/// <summary>
/// Место последовательности в бою: начало, выбор, действие и его последствие, концовки
/// </summary>
public enum CutsceneSequenceCategory
{
    /// <summary>
    /// Values run from 0 to 7 in this order, so reordering changes the number any stored value
    /// refers to.
    /// </summary>
    Start,
    Selector,
    Action,
    Consequence,
    EndWin,
    EndLoss,
    EndWinLoop,
    EndLossLoop
}
