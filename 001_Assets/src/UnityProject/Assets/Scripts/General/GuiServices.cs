/*
 * Binds the four GUI services (animation, loader, manager and timer) to their concrete classes in
 * the IoC container.
 */
using Core;
using GameGUI;
using GameGUI.Animations;

namespace Initializers
{
	public class GuiServices : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IGUIAnimation, GUIAnimation>();
			ioc.register<IGUILoader, GUILoader>();
			ioc.register<IGUIManager, GUIManager>();
			ioc.register<IGUITimer, GUITimer>();
		}
	}
}
