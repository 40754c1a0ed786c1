/*
 * BossView subtype with no members of its own.
 */
using GameGUI.Windows;

public class BossViewWindow : BossView
{
}
