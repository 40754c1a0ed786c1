/*
 * Sets data.toEnabled on the scene object at data.target and on each path in data.targets, then
 * ends immediately.
 */
using UnityEngine;

namespace Game.Quest
{
    /// <summary>
    /// Включает/выключает объекты сцены по путям (target и targets) без анимации
    /// </summary>
    [Action("ui_elem_enabled")]
    public class ToggleElementEnabledAction : BaseAction<ToggleElementEnabledActionData>
    {
        public ToggleElementEnabledAction(ILog log) : base(log)
        {
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            setEnabled(data.target);
            // data.targets must not be null, since foreach over a null array throws.
            foreach (var target in data.targets)
            {
                setEnabled(target);
            }

            actionEnd();
        }

        private void setEnabled(string path)
        {
            // Empty paths are skipped and a missing object is only logged, so one bad path stops
            // neither the other paths nor the end call.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            GameObject target = Platform.SceneUtils.objectByFuzzyPath(path, null, false);
            if (target == null)
            {
                _log.LogErrorFormat(SubTag, "target '{0}' not found", path);
                return;
            }
            target.SetActive(data.toEnabled);
        }
    }
}
