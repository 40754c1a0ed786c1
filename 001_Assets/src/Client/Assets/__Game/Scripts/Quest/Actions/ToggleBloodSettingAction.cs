/*
 * Turns the blood-effects setting on or off from quest data, writing blood_active and saving the
 * settings before ending.
 */
using Data.Settings;


namespace Game.Quest
{
    [ActionData("toggle_blood_setting", "Other/Toggle Blood Setting")]
    public class ToggleBloodSettingActionData : BaseActionData
    {
        [ActionField("Activate blood:", 0, 75)] public bool activateBlood;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("toggle_blood_setting")]
    public class ToggleBloodSettingAction : BaseAction<ToggleBloodSettingActionData>
    {
        IGameSettings _gameSettings;

        public ToggleBloodSettingAction(ILog log, IGameSettings gameSettings) : base(log)
        {
            _gameSettings = gameSettings;
        }


        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            _gameSettings.settings.blood_active = data.activateBlood;
            // Saving right after the write makes the new value part of the saved settings.
            _gameSettings.save();

            actionEnd();
        }
    }
}
