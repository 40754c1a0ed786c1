/*
 * Turns a shader keyword on or off on the material of the scene object named "PlaneOcean", then
 * ends the action.
 */
using UnityEngine;

namespace Game.Quest
{
    [ActionData("change_material_keyword", "Other/Change Material Keyword")]
    public class ChangeMaterialKeywordActionData : BaseActionData
    {
        [ActionField("Material Keyword:")]
        public string materialKeywordName;

        [ActionField("Is Enable:", 1)]
        public bool isEnable = false;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("change_material_keyword")]
    public class ChangeMaterialKeywordAction : BaseAction<ChangeMaterialKeywordActionData>
    {
        public ChangeMaterialKeywordAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            GameObject oceanPlane = GameObject.Find("PlaneOcean");

            // If no object has that name, the scene stays unchanged, but the action still ends.
            if (oceanPlane != null)
            {
                if (data.isEnable)
                {
                    // Renderer.material gives this renderer its own material instance, so the
                    // shared material asset is not changed.
                    oceanPlane.GetComponent<MeshRenderer>().material.EnableKeyword(data.materialKeywordName);
                }
                else
                {
                    oceanPlane.GetComponent<MeshRenderer>().material.DisableKeyword(data.materialKeywordName);
                }
            }

            actionEnd();
        }
    }
}
