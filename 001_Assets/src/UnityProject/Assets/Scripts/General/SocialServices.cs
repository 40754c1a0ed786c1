/*
 * Binds authentication to GooglePlayGameServices and IAppsFlyerPirates to AppsFlyerPirates, which
 * InitTheGame resolves at startup.
 */
using Core;
using Platform.SocialStuff;
using Thirdparty;

namespace Initializers
{
	public class SocialServices : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IAuthenticationProvider, GooglePlayGameServices>();
			ioc.register<IAppsFlyerPirates, AppsFlyerPirates>();
		}
	}
}
