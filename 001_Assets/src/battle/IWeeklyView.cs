/*
 * Declares the weekly event dialog. Set-only properties carry titles, day text, colors, the
 * current day image and the attack button state. The day list is handled through clearDays and
 * createDay, and setCurrentDayIndex takes an index with a completed flag.
 */
using System;
using Data.GameObjects;
using Game;
using UnityEngine;

namespace GameGUI.Windows
{
    public interface IWeeklyView : ILockableView, IGUIDialog
    {
        string title { set; }
        string day { set; }
        Color dayColor { set; }
        string currentDayTitle { set; }
        string currentDayDescriptionState { set; }
        Color currentDayColor { set; }
        Sprite currentDayImage { set; }
        bool attackButtonActive { set; }
        event Action onAttack;
        void setEnemies(GOHero[] enemies);
        void setCurrentDayIndex(int index, bool completed);
        void clearDays();

        WeeklyDay createDay();

        void toggleReward(bool show);
        /// <summary>
        /// Takes a title plus a main and an additional RecompenseHelper. toggleReward takes a
        /// separate show flag.
        /// </summary>
        void setReward(string rewardTitle, Game.Auxiliary.RecompenseHelper reward, Game.Auxiliary.RecompenseHelper rewardAdditional);
        void hideDayTitle();
    }
}
