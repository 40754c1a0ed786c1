/*
 * Action that adds a ButtonInteractChecker to a new GameObject at Execute and ends on a click that
 * misses any enabled Button; shutdown unsubscribes and destroys that GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using GameGUI;
namespace Game.Quest
{
	[ActionAttribute("check_click_trigger")]
	public class CheckClickTrigger : BaseAction
	{
		private ButtonInteractChecker _clickChecker;
		public CheckClickTrigger(ILog log) : base(log)
		{
		}

		public override void Execute (object actionData)
		{
			base.Execute (actionData);
			
			GameObject checkerObject = new GameObject ();
			_clickChecker = checkerObject.AddComponent<ButtonInteractChecker>();
			_clickChecker.onClick += click;
		}
		
		private void click(GameObject clickedObject)
		{
			// Ends on a null object, one without a Button, or one whose Button component is
			// disabled; clicks on enabled buttons are ignored.
			if (clickedObject == null
			    || clickedObject.GetComponent<Button>() == null
			    || clickedObject.GetComponent<Button>().enabled == false) 
			{
				actionEnd();
			}
		}
		
		protected override void shutdownActions(bool isHardShutdown = false)
		{
			base.shutdownActions (isHardShutdown);
			if (_clickChecker != null)
			{
				_clickChecker.onClick -= click;
				GameObject.Destroy(_clickChecker.gameObject);
			}
		}
	}
}
