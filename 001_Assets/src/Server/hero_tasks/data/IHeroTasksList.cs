/*
 * Declares the hero task list view. It raises prepare, claim and skip events, each with a
 * HeroTaskItem, takes a whole list through replace and drops a single task through remove.
 */
using System;
using System.Collections.Generic;

namespace GameGUI.Windows.HeroTask
{
    public interface IHeroTasksList : IGUIView
    {
        event Action<HeroTaskItem> onPrepare;
        event Action<HeroTaskItem> onClaim;
        event Action<HeroTaskItem> onSkipProgress;
        void replace(List<HeroTaskWrapper> data);
        void remove(HeroTaskWrapper data);
    }
}
