/*
 * Declares a single method that takes an Action callback for confirming an attack.
 */
using System;

namespace GameGUI.Windows
{
    public interface IGUIBattleAttackConfirm
    {
        void confirmAttack(Action callback);
    }
}
