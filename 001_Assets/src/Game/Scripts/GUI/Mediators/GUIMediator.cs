using GameGUI;

/// <summary>
/// Основа посредников, которые ведут последовательность окон и экранов (бой, подготовка, итоги).
/// </summary>
public abstract class GUIMediator
{
    protected readonly IGUIManager _guiManager;

    protected GUIMediator(IGUIManager guiManager)
    {
        _guiManager = guiManager;
    }
}
