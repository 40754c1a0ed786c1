/*
 * Debug behaviour for an animator state that logs the alpha of the CanvasGroup on the animator's
 * own GameObject when the state is entered, on each update and on exit. It logs at error level
 * under LogTag. onlyName limits the logging to an animator with that name. When onlyName is null
 * or empty, every animator using the state is logged.
 */
using UnityEngine;
using Common;

namespace GameGUI.Animations
{
	public class Log : StateMachineBehaviour {
		static readonly string LogTag = "Log_StateMachineBehaviour";
		public string onlyName = null;
		
		readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);
			if(string.IsNullOrEmpty(onlyName) || animator.name == onlyName)
			{
				// GetComponent looks only at the animator's own GameObject, so that object needs a
				// CanvasGroup.
				_log.instance.LogError(LogTag, "Enter "+animator.GetComponent<CanvasGroup>().alpha);
			}
		}
		
		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateUpdate(animator, stateInfo, layerIndex);
			if(string.IsNullOrEmpty(onlyName) || animator.name == onlyName)
			{
				_log.instance.LogError(LogTag, "Update "+animator.GetComponent<CanvasGroup>().alpha);
			}
		}
		
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
		{
			base.OnStateExit(animator, stateInfo, layerIndex);
			if(string.IsNullOrEmpty(onlyName) || animator.name == onlyName)
			{
				_log.instance.LogError(LogTag, "Exit "+animator.GetComponent<CanvasGroup>().alpha);
			}
		}
	}	
}
