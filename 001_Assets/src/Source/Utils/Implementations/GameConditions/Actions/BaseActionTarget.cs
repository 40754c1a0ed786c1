using UnityEngine;

namespace Game.Quest
{
	// Часть BaseAction, которая ищет объекты сцены по пути (Platform.SceneUtils)
	public abstract partial class BaseAction
	{
		// объект сцены по пути; если его нет - действие завершается, чтобы квест не встал
		protected GameObject getTargetOrFinish(string path)
		{
			GameObject target = Platform.SceneUtils.objectByFuzzyPath(path);
			if (target == null)
			{
				_log.LogErrorFormat(SubTag, "target '{0}' not found", path);
				actionEnd();
			}
			return target;
		}
	}
}
