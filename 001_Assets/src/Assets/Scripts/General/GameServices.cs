/*
 * Registers gameplay services in the IoC container: mission and game models, the game controller,
 * scene and hero objects, weapon and ship factories, effects, offers, quests, battle generation
 * and parameters, sequences, chests and several data libraries. Each call binds an interface to
 * the class supplied for it. Mission models and PvP-building models are bound through
 * SmartFactory, so callers get a factory for them.
 */
using Core;
using Data;
using Data.Battle;
using Data.GameObjects;
using Game;
using Game.Battle;
using Game.Battle.Generator;
using Game.Mission;
using Game.Offers;
using Game.PvP;
using Game.PvP.Building;
using Game.Quest;
using Game.Sequences;
using Game.Ship;
using GameGUI;
using GameGUI.Other;
using GameGUI.ScreenManagement;
using GameGUI.TauntMessage;
using Server;

namespace Initializers
{
	internal class GameServices : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISmartFactory<IMissionModel>, SmartFactory<IMissionModel, MissionModel>>();
			ioc.register<IGameModel, GameModel>();
			ioc.register<IGameController, GameController>();
			ioc.register<ISplashScreenPartModel, SplashScreenPartModel>();
			ioc.register<IGameModeWatcher, GameModeWatcher>();
			ioc.register<ISceneObjects, SceneObjects>();
			ioc.register<IInteractChecker, InteractChecker>();
			ioc.register<IHeroesLibrary, HeroesLibrary>();
			ioc.register<IGOHeroFactory, GOHeroFactory>();
			ioc.register<IWeaponsFactory, WeaponsFactory>();
			ioc.register<IShipFactory, ShipFactory>();
			ioc.register<IGameEffects, GameEffects>();
			ioc.register<IParticlePlayer, ParticlePlayer>();
			ioc.register<IResourcesObjectFactory, ResourcesObjectFactory>();
			ioc.register<IPoolObjectsSaver, PoolObjectsSaver>();
			ioc.register<IOfferModel, OfferModel>();
			ioc.register<IQuestLibrary, QuestLibrary>();
			ioc.register<IQuestController, QuestController>();
			ioc.register<IBattleGeneratorAI, BattleGeneratorAI>();
			ioc.register<ISequenceImporter, SequenceImporter>();
			// The five ISimpleLibrary bindings differ only in their template type argument. Each
			// closed generic type is a separate interface, so buildings, taunt messages, missions,
			// PvP ships and tactics each resolve to their own library class.
			ioc.register<ISimpleLibrary<PvPBuildingTemplate>, PvPBuildingsLibrary>();
			ioc.register<ISimpleLibrary<TauntMessageTemplate>, TauntMessageLibrary>();
			ioc.register<ISimpleLibrary<GOMissionTemplate>, MissionLibrary>();
			ioc.register<ISimpleLibrary<PvPShipsTemplate>, PvPShipsLibrary>();
			ioc.register<ISimpleLibrary<BattleTactic>, TacticLibrary>();
			ioc.register<IBattleParameters, BattleParameters>();
			ioc.register<IChestsController, ChestsController>();
			ioc.register<ISmartFactory<IPvPBuildingModel>, SmartFactory<IPvPBuildingModel, PvPBuildingModel>>();
		}
	}
}
