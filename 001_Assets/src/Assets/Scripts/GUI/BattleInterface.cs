/*
 * Battle interface states stored as short; values are implicit, PreviewEnemy 0 through Placement
 * 6, so reordering changes stored numbers.
 */
namespace GameGUI {
    public enum BattleInterface : short {
        PreviewEnemy,
        PreparePlayerPreviewEnemy,
        PreparePlayerNoPreviewEnemy,

        Battle,
        BattleComplete,

        LetterboxMode,

        Placement
    }
}
