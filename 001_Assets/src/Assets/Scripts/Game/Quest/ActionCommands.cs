/*
 * String keys for quest actions, conditions and triggers. Blank lines group them into special
 * actions, client commands, conditions, triggers, duration, battle and gesture events, state
 * changes, the command key and end states. Each value is const, so it is copied into every
 * compiled use; changing a value needs a rebuild of all callers, and the new value must still
 * match the strings it is compared with exactly.
 */
namespace Game.Quest
{
    /// <summary>
    /// The class is static and holds only compile-time constants, so it has no state and nothing to
    /// initialise; every value is lowercase.
    /// </summary>
    public static class ActionCommands
    {
        public const string TemplateAction = "template";
        public const string NeverendAction = "neverend";

        /// <summary>
        /// The value is "event", not "send_event"; that second key belongs to SendThirdpartyEvent
        /// further down, so the two must not be swapped.
        /// </summary>
        public const string SendEvent = "event";
        public const string ShowTalk = "show_talk";
        /// <summary>
        /// ShowHint uses the short value "hint", so key text and constant name do not always line
        /// up; always refer to keys through the constants.
        /// </summary>
        public const string ShowHint = "hint";
        public const string ShowTooltip = "show_tooltip";
        public const string ShowArrow = "show_arrow";
        public const string HideArrow = "hide_arrow";
        public const string ShowTip = "show_tip";
        public const string CloseTip = "close_tip";
        /// <summary>
        /// Show and hide keys come in pairs with separate values, such as show_hand and hide_hand,
        /// so each side is matched on its own.
        /// </summary>
        public const string ShowHand = "show_hand";
        public const string HideHand = "hide_hand";
        public const string ActiveUIElement = "active_ui_element";
        public const string ShowBattlePortraitHand = "show_battle_portrait_hand";
        public const string ToggleLetterbox = "toggle_letterbox";
        /// <summary>
        /// Several names differ from their values: ToggleElementEnabled maps to ui_elem_enabled and
        /// ToggleUIElementVisible maps to ui_elem_visible.
        /// </summary>
        public const string ToggleElementEnabled = "ui_elem_enabled";
        public const string SwapShopItems = "swap_shop_items";
        public const string SwapShopAvailableItems = "swap_shop_available_items";
        public const string SwapFreeSkipStamina = "swap_free_skip_stamina";
        public const string WaitElementDraggedAndDropped = "elem_dragndropped";
        public const string SetScrollbarValue = "set_scrollbar_value";
        public const string ToggleUIElementVisible = "ui_elem_visible";
        public const string ToggleOnlyUIElementInteractive = "ui_elem_only_interactive";
        public const string ToggleOnlyUIElementDraggable = "only_elem_draggable";
        public const string BattleAction = "battle_action";
        public const string LockGestureFail = "lock_gesture_fail";
        public const string StartBattle = "start_battle";
        public const string StartTutorialBattle = "start_tutorial_battle";
        public const string PauseBattle = "pause_battle";
        public const string ResumeBattle = "resume_battle";
        public const string BattleStartedTrigger = "battle_started_trigger";
        public const string AddPlayerRage = "add_player_rage";
        public const string BattleHeroesMod = "battle_heroes_mod";
        public const string ChangeSequenceSet = "change_sequence_set";
        public const string BattleFatalityChance = "battle_fatality_chance";
        public const string BattleCompleteTrigger = "battle_complete_trigger";
        public const string DelayAction = "delay";
        public const string OpenShopTab = "open_shop_tab";
        /// <summary>
        /// open_screen is the action key; the trigger for an opened screen is the separate
        /// open_screen_trigger below.
        /// </summary>
        public const string OpenScreen = "open_screen";
        public const string ClearScreenStack = "clear_screen_stack";
        public const string Fade = "fade";
        public const string StartMissionOnClient = "start_mission_clent";
        /// <summary>
        /// interact_with_object here and interact_with_object_trigger below are separate keys.
        /// </summary>
        public const string InteractWithObject = "interact_with_object";
        public const string OpenScene = "open_scene";
        public const string CameraFly = "camera_fly";
        public const string ToggleQuestActiveMode = "quest_active_mode";
        public const string QuestActiveModeTrigger = "quest_active_mode_trigger";
        public const string ToggleInputEnabled = "toggle_input_enabled";
        public const string CancelEncounters = "cancel_encounters";
        public const string SetBundlePart = "set_bundle_part";
        public const string SetTeamOnClient = "set_team_on_client";
        public const string OpenEncounter = "open_encounter";
        /// <summary>
        /// Likewise, open_dialog and close_dialog are actions, distinct from open_dialog_trigger
        /// and close_dialog_trigger.
        /// </summary>
        public const string OpenDialog = "open_dialog";
        public const string CloseDialog = "close_dialog";
        public const string SendStat = "send_stat";
        public const string LoadAudioGroup = "load_audio_group";
        public const string UnloadAudioGroup = "unload_audio_group";
        public const string ExecuteAudioEvent = "execute_audio_event";
        public const string BattlePrepareHateHand = "prepare_hate_hand";
        public const string ToggleBackgroundActive = "toggle_background_active";
        public const string ToggleBloodSetting = "toggle_blood_setting";
        public const string SceneOpenBlock = "scene_open_block";
        public const string ShowPushWindow = "show_push_window";
        public const string ShowRateWindow = "show_rate_window";
        public const string NodeEnd = "node_end";
        /// <summary>
        /// send_event is this key; the plain "event" key is SendEvent above.
        /// </summary>
        public const string SendThirdpartyEvent = "send_event";
        public const string PlaySequence = "play_sequence";
        public const string ChangeMaterialKeyword = "change_material_keyword";
        public const string SetCameraFOV = "set_camera_fov";

        /// <summary>
        /// Every key in this group ends in _condition.
        /// </summary>
        public const string CurrentScreenCondition = "current_screen_condition";
        public const string CurrentDialogCondition = "current_dialog_condition";
        public const string LastStoryCondition = "last_story_condition";
        public const string HasDefaultRegionCondition = "has_default_region_condition";
        public const string ActiveQuestCondition = "active_quest_condition";

        /// <summary>
        /// All keys here end in _trigger except server_message_received, so the suffix alone does
        /// not mark a key as a trigger.
        /// </summary>
        public const string ScreenOpened = "open_screen_trigger";
        public const string ScreenClosed = "close_screen_trigger";
        public const string ScenesLoaded = "scenes_loaded_trigger";
        public const string DialogOpened = "open_dialog_trigger";
        public const string ServerMessageReceived = "server_message_received";
        public const string DialogClosed = "close_dialog_trigger";
        public const string AllDialogsClosed = "close_all_dialogs_trigger";
        public const string OtherUIOpened = "open_otherui_trigger";
        public const string OtherUIClosed = "close_otherui_trigger";
        public const string MissionStarted = "mission_started_trigger";
        public const string SequenceEnded = "sequence_end_trigger";
        public const string InteractWithObjectTrigger = "interact_with_object_trigger";
        public const string InteractWithUITrigger = "interact_with_ui_trigger";

        public const string QuestDuration = "quest_duration";

        /// <summary>
        /// This group mixes suffixes: the gesture and tactic keys carry none, while keys such as
        /// full_player_rage_trigger and counter_trigger end in _trigger.
        /// </summary>
        public const string GestureShowed = "gesture_showed";
        public const string GestureSuccess = "gesture_success";
        public const string GestureClose = "gesture_close";
        public const string GestureEnabled = "change_gesture_enabled";
        public const string FreeAttackStarted = "free_attack_started";
        public const string FreeAttackComplete = "free_attack_complete";
        public const string EnemySelectorStarted = "enemy_selector_started";
        public const string TacticsShowed = "tactics_showed";
        public const string ShotPlayed = "shot_played";
        public const string TacticSelected = "tactic_selected";
        public const string TacticSetter = "tactic_setter";
        /// <summary>
        /// The value puts full_ in front of what the name says: PlayerRageTrigger maps to
        /// full_player_rage_trigger.
        /// </summary>
        public const string PlayerRageTrigger = "full_player_rage_trigger";
        public const string HeroesRecoveryTrigger = "heroes_recovery_trigger";
        public const string BattleEndClosed = "battle_end_closed";
        /// <summary>
        /// team_quantity_change drops the Preview part of the constant name.
        /// </summary>
        public const string PreviewTeamQuantityChange = "team_quantity_change";
        /// <summary>
        /// portrait_interaction likewise drops the Hero part of the name.
        /// </summary>
        public const string HeroPortraitInteraction = "portrait_interaction";
        public const string CheckClickTrigger = "check_click_trigger";
        public const string TryOpenSceneTrigger = "try_open_scene_trigger";
        public const string TaskFilledTrigger = "task_filled_trigger";
        /// <summary>
        /// counter_trigger is distinct from the plain counter key in the group below.
        /// </summary>
        public const string CounterTrigger = "counter_trigger";
        public const string LevelReceivedTrigger = "level_received_trigger";
        public const string SessionReceivedTrigger = "session_received_trigger";
        public const string PlayedTimeReceivedTrigger = "played_time_received_trigger";

        /// <summary>
        /// Several values put the noun first, as in hero_add for AddHero and hero_exp for
        /// AddHeroExp, and some are single words such as flag, storage and rewards.
        /// </summary>
        public const string AddHero = "hero_add";
        public const string AddHeroExp = "hero_exp";
        public const string DeleteHero = "hero_delete";
        public const string FlagChange = "flag";
        public const string StorageChange = "storage";
        public const string StashRemove = "stash_remove";
        public const string InventorySwap = "inventory_swap";
        public const string Rewards = "rewards";
        public const string EpisodeStart = "episode_start";
        public const string EpisodeActivate = "episode_activate";
        public const string MissionStart = "mission_start";
        public const string MissionFinish = "mission_finish";
        /// <summary>
        /// The value carries a tutor_ prefix that the constant name lacks.
        /// </summary>
        public const string StaminaRecoveryStop = "tutor_stamina_recovery_stop";
        public const string SetTeam = "set_team";
        public const string SetDefenders = "set_defenders";
        public const string Counter = "counter";

        public const string QuestCmd = "cmd";

        /// <summary>
        /// cancel, fail and exit close the list as single-word keys.
        /// </summary>
        public const string Cancel = "cancel";
        public const string Fail = "fail";
        public const string Exit = "exit";
    }
}
