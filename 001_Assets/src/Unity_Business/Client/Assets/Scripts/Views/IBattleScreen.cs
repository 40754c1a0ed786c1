/*
 * Declares what a battle screen must offer its controller: three events, accessors for the arena
 * material helper, hero manager, gesture view, sequence loader and initiative panel, and methods
 * for setup and teardown, interface mode, arena, portraits, rage and tactics.
 */
using System;
using Core;
using Data.Battle;
using Data.GameObjects;
using Game;
using Game.Sequences;
using Platform;

namespace GameGUI
{
	/// <summary>
	/// Экран боя, каким его видит BattleController: сцена, герои, жесты, панель инициативы, ярость, тактики.
	/// </summary>
	public interface IBattleScreen : IGUIScreen
	{
		event Action<int> onUseAbility;
		event Action onUnletterboxing;
		event Action<int, bool> onTacticSelected;

		BattleArenaMaterialHelper battleArenaMaterialHelper { get; }
		HeroesManager heroesManager { get; }
		GestureManagerView gestureManager { get; }
		ISequenceLoader sequenceLoader { get; }
		/// <summary>
		/// Returns the concrete HeroesHealthPanel, so turn-order portraits are driven through that
		/// class's own methods rather than through this interface.
		/// </summary>
		HeroesHealthPanel initiativePanel { get; }

		void init(IScheduler scheduler, IResourceManager resourceManager, GameGUI.Animations.IGUIAnimation guiAnimation, IParticlePlayer particlePlayer, IPlatformStuff platform, IGameEffects gameEffects);
		void shutdown();

		void toggleUI(BattleInterface type);
		void setAutobattleButtonsActive(bool isActive, bool pauseButtonActive = true);
		void setAutobattleButtonsShowed(bool isShowed);
		void setArena(string arenaName, string[] parameters);
		void setModification(string modification);
		void showModification();
		void showTurnCounter(int currentCounter, int maxCount);
		void setCanShowSurrenderButton(bool canShowSurrenderButton);

		void startBattle();
		void onBattleEnd();
		void damaged();
		void unLetterboxing(Action unletterboxingAction);

		void removeAllPortraits();
		void createPortrait(int heroNum, GOHero hero, string appendId = "");
		void setRageValue(bool isPlayer, float rageValue, string rageDescription);

		void showTactics(BattleTacticExtension[] tacticsData);
		void showCurrentTactic(BattleTacticExtension tacticData, bool isPlayer);
		void setCurrentTactic(string imageName, bool isPlayer, BattleTacticExtension tacticData);
		void hideCurrentTactic(bool hideBack = false);
		void tacticsTimeout();
	}
}
