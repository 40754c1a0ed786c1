/*
 * Action that, at Execute, blocks the named object on IInteractChecker and subscribes to its
 * interaction notices, ending when a notice names that object; shutdown removes the block and
 * unsubscribes.
 */
namespace Game.Quest
{
	[ActionAttribute("interact_with_object_trigger")]
	public class InteractWithObjectTrigger : BaseAction
	{
		private readonly IInteractChecker _interactChecker;
		private string _objectName;
		
		public InteractWithObjectTrigger(ILog log, IInteractChecker interactChecker) : base(log)
		{
			_interactChecker = interactChecker;
		}

		public override void Execute (object actionData)
		{
			base.Execute (actionData);
			_objectName = (actionData as InteractWithObjectTriggerData).objectName;
			_interactChecker.addBlock(_objectName);
			_interactChecker.notifyInteractionCheck += checkInteract;
		}

		private void checkInteract(string objName)
		{
			// Names are compared by exact string equality.
			if (_objectName == objName)
				actionEnd();
		}
		
		protected override void shutdownActions (bool isHardShutdown = false)
		{
			base.shutdownActions (isHardShutdown);
			_interactChecker.removeBlock(_objectName);
			_interactChecker.notifyInteractionCheck -= checkInteract;
		}
	}
}
